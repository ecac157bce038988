/*
 * Turns a base64 string from a binding into a bitmap, or a placeholder image path when decoding
 * fails; conversion back passes values through unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace PowerEmailMultipleImageUploader.Converters
{
    public class BinaryToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // A non-string value makes the cast throw, as does malformed base64, so both
                    // cases reach the fallback below.
                    byte[] data = System.Convert.FromBase64String((string)value);
                    MemoryStream ms = new MemoryStream(data);
                    BitmapImage image = new BitmapImage();
                    image.SetSource(ms);
                    return image;
                }
                catch (Exception)
                {
                    // Returned as a resource path string, not an image object.
                    return "/PowerEmailMultipleImageUploader;component/Content/Image/no_image.png";
                }
                
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Nothing is re-encoded to base64.
            return value;
        }
    }
}
