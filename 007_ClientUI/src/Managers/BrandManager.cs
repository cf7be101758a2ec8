/*
 * Holds a settable static brand name and loads a fixed brand image from the application's
 * resources, returning null if loading throws.
 */
using System;
using System.Windows.Media.Imaging;

namespace Client.UI.Managers
{
    public class BrandManager
    {
        public static string BrandName { get; set; }
        public static BitmapImage BrandImgPath
        {
            get
            {
                try
                {
                    // The two nameof parts join into "Client.UI", the assembly named in the pack
                    // URI; each read builds a new image.
                    return new BitmapImage(new Uri($"pack://application:,,,/{nameof(Client)}.{nameof(UI)};component/Images/ixneVex-light.png"));
                }
                catch (Exception ex)
                {
                    // Callers must handle a null image.
                    return null;
                }
            }
        }
    }
}
