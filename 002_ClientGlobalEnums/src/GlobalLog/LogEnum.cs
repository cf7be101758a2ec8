namespace Client.Global.GlobalLog;

/// <summary>
/// Names of the NLog loggers, passed to LogManager.GetLogger. Constants rather than an enum, so
/// each one is already the string the logging configuration matches.
/// </summary>
public static class LogEnum
{
    public const string ClientCommLogger = "ClientCommLogger";
    public const string ClientMktLibBOLogger = "ClientMktLibBOLogger";
    public const string ClientProviderLogger = "ClientProviderLogger";
    public const string ClientUILogger = "ClientUILogger";
    public const string ReportLogger = "ReportLogger";
}
