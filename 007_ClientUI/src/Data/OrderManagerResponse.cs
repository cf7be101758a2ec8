namespace Client.UI.Data
{
    /// <summary>
    /// Outcomes the order manager reports, with explicit codes from 0 to 13. They cover
    /// confirmation, success or failure, validation and argument errors, locate requests and
    /// rejection.
    /// </summary>
    public enum OrderManagerResponse
    {
        NotDefine = 0,
        OrderConfirm = 1,
        OrderNotConfirm = 2,
        OrderSuccessfull = 3,
        OrderUnsuccesfull = 4,
        OrderValidationFail = 5,
        OrderError = 6,
        OrderSellLongFail = 7,
        LessArgument = 8,
        InvalidArgument = 9,
        LocateRequest = 10,
        CommandNotFound = 11,
        OrderNotAllowed = 12,
        OrderRejected = 13
    }
}
