namespace Client.UI.Data
{
    /// <summary>
    /// Categories for reported exceptions, by where they arose: the dispatcher, window or view
    /// creation, closing or showing a window, or general and internal errors.
    /// </summary>
    public enum ExceptionType
    {
        None = 0,
        Dispatcher_UnhandledException = 1,
        Exception_In_Window_Generation = 2,
        Exception_In_View_Generation = 3,
        Exception_On_Window_Closing = 4,
        Exception_On_Show_Window = 5,
        General_Exception = 6,
        Internal_Exception = 7
    }
}
