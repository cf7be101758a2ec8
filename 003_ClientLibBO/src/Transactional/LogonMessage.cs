/*
 * Carries a user's logon name and password with a request type and query key.
 */
namespace Client.LibBO.Transactional
{
    public class LogonMessage
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string RequestType { get; set; }
        public string QueryKey { get; set; }
    }
}
