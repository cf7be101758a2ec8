/*
 * Pairs a user and booth with a log-out time of day held as a TimeSpan.
 */
namespace Client.LibBO.StaticData;

public class LogInOutSchedule
{
    public string Username { get; set; }
    public string BoothID { get; set; }
    public TimeSpan LogOutTime { get; set; }
}
