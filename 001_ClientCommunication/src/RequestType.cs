/*
 * Request kinds; NULL is the zero value, so an unset field reads as NULL.
 */
namespace Client.Communication;

public enum RequestType
{
    NULL,
    Query,
    QueryContinous,
    Set,
    Unsubscribe,
    Remove,
    ComplexQuery
}
