/*
 * Describes one environment by name, id and configuration code, with minimum and maximum versions
 * kept as strings.
 */
namespace Client.LibBO.StaticData;
public class Environments
{
    public string Name { get; set; }
    public string MinVersion { get; set; }
    public string MaxVersion { get; set; }
    public string ConfigurationCode { get; set; }
    public string EnvironmentID { get; set; }
}
