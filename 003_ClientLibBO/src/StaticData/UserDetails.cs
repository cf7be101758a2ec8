/*
 * Holds one user's identity, password, login state, profile servers, traders and default order
 * settings, with the initialized strings starting null and the flags false.
 */
namespace Client.LibBO.StaticData;

public class UserDetails
{
    public string UserName { get; set; } = null;
    public string FirstName { get; set; } = null;
    public string LastName { get; set; } = null;

    public string Password { get; set; } = null;
    
    public string BoothID { get; set; } = null;
    public string FirmID { get; set; } = null;
    public string UserID { get; set; } = null;
    public string ID { get; set; } = null;
    /// <summary>
    /// LastLogin has no initializer, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public DateTime LastLogin { get; set; }
    public bool LoginEnabled { get; set; } = false;
    public bool LoggedIn { get; set; } = false;
    
    public string ProfileServers { get; set; } = null;
    public string Traders { get; set; } = null;
    public long SeekInfo { get; set; } = 0;
    /// <summary>
    /// The Default* strings have no initializer either, so they also start null.
    /// </summary>
    public string DefaultTIF { get; set; }
    public string DefaultOrderType { get; set; }
    public string DefaultDestination { get; set; }
    public string DefaultAccount { get; set; }
    public string DefaultCommType { get; set; }
}
