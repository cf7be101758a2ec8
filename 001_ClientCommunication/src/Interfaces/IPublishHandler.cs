/*
 * Update callback carrying the response, its query key and an EventType, raised through OnUpdate.
 */
using Client.Communication.Configurations;

namespace Client.Communication.Interfaces;

public delegate void delOnUpdate<in TResponse>(TResponse response, string queryKey, EventType eventType);

public interface IPublishHandler<out TResponse>
{
    event delOnUpdate<TResponse> OnUpdate;
}
