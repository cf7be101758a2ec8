namespace Client.UI.Data
{
    /// <summary>
    /// Put or call flag stored as the char codes of '0' and '1'; zero means unset.
    /// </summary>
    public enum PutCall
    {
        NULL_PUT_CALL=0,
        PUT = '0', 
        CALL = '1' 
    }
}
