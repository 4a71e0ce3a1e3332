/*
 * Fetches bitmap images from the running WPF application's resources by key.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace LOCKet 
{
    public class LocketImage
    {
        public static BitmapImage LoadImage(string imgid)
        {
            // Throws if the key is missing or if the resource found is not a BitmapImage.
            return (BitmapImage)System.Windows.Application.Current.FindResource(imgid);
        }


        public LocketImage()
        {
        }
    }
}
