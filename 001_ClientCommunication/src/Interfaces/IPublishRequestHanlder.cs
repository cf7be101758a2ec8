namespace Client.Communication.Interfaces;

/// <summary>
/// A request handler that also pushes updates, for streamable query services.
/// </summary>
public interface IPublishRequestHanlder<in TRequest, out TResponse> : IMessageHandler<TRequest, TResponse>, IPublishHandler<TResponse>
{
}
