/*
 * Groups client identity, booth, machine and version strings with a raw user settings string into
 * one plain data holder.
 */
namespace Client.LibBO.DTOs;

public class SettingDTO
{
    public string ClientName { get; set; }
    public string UserName { get; set; }
    public string BoothID { get; set; }
    public string ClientVersion { get; set; }
    public string ComputerIdentifier { get; set; }
    public string userSettings { get; set; }
    public string RemoteVersion { get; set; }
    public string LocalVersion {get;set;}
}
