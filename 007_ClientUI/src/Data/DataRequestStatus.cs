namespace Client.UI.Data
{
    /// <summary>
    /// States of a data request, from subscription to success or failure; None is zero.
    /// </summary>
    public enum DataRequestStatus
    {
        None = 0,
        Subscribed,
        UnSubscribed,
        Succeed,
        Failed
    }
}
