namespace Client.Communication;

/// <summary>
/// Delimiters of the tag=value text messages (risk feed, stream heartbeats). Messages are read
/// line by line, so the terminator is a newline.
/// </summary>
public static class Global
{
    public const char FieldSeparator = '\u0001';

    public const char MessageTerminator = '\n';
}
