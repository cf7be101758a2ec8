/*
 * Plain holder of nullable user name, booth id and theme name strings.
 */
namespace Shared.WPF.Data
{
    public class LastUserDetails
    {
        public string? UserName { get; set; }
        public string? BoothId { get; set; }
        public string? ThemeName { get; set; }
    }
}
