/*
 * Result codes: zero is Success, with OK as its alias; Failure, OldClient and ALREADY_LOGGED_IN
 * are negative.
 */
namespace Client.Communication;

public enum Status
{
    Failure = -1,
    Success = 0,
    Information = 1,
    ServerError = 2,
    OldClient = -5,
    OK = Success,
    ALREADY_LOGGED_IN = -2
}
