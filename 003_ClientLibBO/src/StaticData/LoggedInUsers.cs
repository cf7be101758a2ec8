/*
 * Records one user session by user, booth, machine and client identifiers, with status text,
 * last-login TimeSpan and active flag.
 */
namespace Client.LibBO.StaticData;

public class LoggedInUsers
{
    public string User { get; set; }
    public string BoothID { get; set; }
    public string ComputerIdentifier { get; set; }
    public string ClientIdentifier { get; set; }
    public string Text { get; set; }
    public TimeSpan LastLogin { get; set; }
    public bool IsActive { get; set; }
}
