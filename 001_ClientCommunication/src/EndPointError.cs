/*
 * Three kinds of endpoint failure: initial data, sending and subscribing.
 */
namespace Client.Communication;

public enum EndPointError
{
    ErrorGettingInitialData,
    ErrorSendingData,
    ErrorSubscribing
}
