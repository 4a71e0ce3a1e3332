/*
 * Fetches bitmap images from the running WPF application's resources by key.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace LOCKet 
{
    public class LocketImage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage LoadImage(string imgid)
        {
            // Throws if the key is missing or if the resource found is not a BitmapImage.
            return (BitmapImage)System.Windows.Application.Current.FindResource(imgid);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocketImage()
        {
        }
    }
}
