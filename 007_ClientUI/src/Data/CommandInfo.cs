namespace Client.UI.Data
{
    /// <summary>
    /// A command name for the action and order managers with its arguments, read by position.
    /// </summary>
    public class CommandInfo
    {
        public string Command { get; set; }
        public object[] Args { get; set; } = Array.Empty<object>();
    }
}
