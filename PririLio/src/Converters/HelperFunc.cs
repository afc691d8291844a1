using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PririLio.Converters
{
    public static class HelperFunc
    {
        /// <summary>
        /// The page's thumbnail: a blank placeholder icon shipped with the assembly.
        /// </summary>
        public static ImageSource GetIconImageSource()
        {
            return new BitmapImage(new Uri("pack://application:,,,/PririLio;component/src/Resources/placeholder.png"));
        }
    }
}
