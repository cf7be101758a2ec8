using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Reflection;
using System.Windows.Media;
using Client.UI.Managers;
using System.Windows;

namespace Client.UI.ViewModels
{
    [POCOViewModel()]
    public class AboutViewModel

    {
        public virtual string Version { get; set; }
        public virtual string AllRightsReserver { get; set; }
        public virtual string Email { get; set; }
        public virtual ImageSource BrandImage { get; set; }

        public AboutViewModel()
        {
            Initializer();
        }
        private void Initializer()
        {

            BrandImage = BrandManager.BrandImgPath;
            // The version comes from the assembly running this code, as a dotted version string.
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The year is read from the local clock when the view model is built, so it stays
            // fixed while the dialog is open.
            AllRightsReserver = $@"©{DateTime.Now.Year} | Sample Trading Co | All Rights Reserved";
            Email = @" support@vendor.example";
        }
    }
}
