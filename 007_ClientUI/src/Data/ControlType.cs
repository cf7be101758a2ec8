namespace Client.UI.Data
{
    /// <summary>
    /// Kinds of input control; TextBox is zero and the rest count upward.
    /// </summary>
    public enum ControlType
    {
        TextBox = 0,
        SpinButton,
        CheckBox,
        DateTime
    }
}
