/*
 * Shrinks an image read from a file stream so it fits within a given width and height, keeps its
 * aspect ratio, and re-encodes it in the same format. All the work happens in the constructor. It
 * reads the whole stream into memory, picks a matching decoder and encoder by file extension,
 * resizes through Resize, and writes the result into _ms, which GetNewImageStream then hands out.
 * The input file stream is closed at the end.
 */
using System;
using ImageTools;
using ImageTools.IO.Bmp;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using ImageTools.IO;
using System.IO;
using System.IO.IsolatedStorage;
using ImageTools.Filtering;

namespace PowerEmailMultipleImageUploader.ImageResizer
{
    public class ImageResizer
    {
        System.IO.FileStream _stream;
        ExtendedImage _bitmap = new ExtendedImage();
        ExtendedImage _img = new ExtendedImage();
        NearestNeighborResizer _resizer = new NearestNeighborResizer();
        MemoryStream _ms = new MemoryStream();

        public ImageResizer(System.IO.FileStream stream, int newWidth, int newHeight, string fileExtension)
        {
            byte[] content = new byte[stream.Length];
            stream.Read(content, 0, content.Length);

            MemoryStream originalStream = new MemoryStream(content, true);

            // The extension check ignores case through ToLower. Any extension other than .jpg,
            // .jpeg, .png or .bmp skips every branch and leaves _ms empty.
            if (fileExtension.ToLower() == ".jpg" || fileExtension.ToLower() == ".jpeg")
            {

                JpegDecoder jpgDecoder = new JpegDecoder();
                jpgDecoder.Decode(_bitmap, originalStream);

                _bitmap.SetSource(originalStream);

                _img = Resize(newWidth, newHeight);

                JpegEncoder jpgEncoder = new JpegEncoder();
                jpgEncoder.Encode(_img, _ms);


            }
            else if (fileExtension.ToLower() == ".png")
            {
                PngDecoder pngDecoder = new PngDecoder();
                pngDecoder.Decode(_bitmap, originalStream);

                _bitmap.SetSource(originalStream);
                _img = Resize(newWidth, newHeight);

                PngEncoder pngEncoder = new PngEncoder();
                pngEncoder.Encode(_img, _ms);

            }
            else if (fileExtension.ToLower() == ".bmp")
            {
                BmpDecoder bmpDecoder = new BmpDecoder();
                bmpDecoder.Decode(_bitmap, originalStream);

                _bitmap.SetSource(originalStream);
                _img = Resize(newWidth, newHeight);

                BmpEncoder bmpEncoder = new BmpEncoder();
                bmpEncoder.Encode(_img, _ms);

            }

            stream.Close();
            originalStream.Close();
        }
        /// <summary>
        /// Returns the stream filled by the constructor, the same instance on every call.
        /// </summary>
        public MemoryStream GetNewImageStream()
        {
            return _ms;
        }

        ExtendedImage Resize(int newWidth, int newHeight)
        {
            // Images already within both bounds are returned as they are, so nothing is ever
            // enlarged.
            if (_bitmap.PixelWidth > newWidth || _bitmap.PixelHeight > newHeight)
            {
                int desWidth, desHeight;
                float ratio = 0, horizontalFactor = 0, verticalFactor = 0;

                // Scaling by the smaller factor makes both sides fit. Example: 800x600 into
                // 400x400 gives factors 0.5 and about 0.667, so the ratio is 0.5 and the result is
                // 400x300.
                horizontalFactor = (float)newWidth / _bitmap.PixelWidth;
                verticalFactor = (float)newHeight / _bitmap.PixelHeight;

                if (verticalFactor < horizontalFactor)
                    ratio = verticalFactor;
                else
                    ratio = horizontalFactor;
                // The int cast truncates, so a side can come out one pixel under the exact scaled
                // size.
                desWidth = (int)(_bitmap.PixelWidth * ratio);
                desHeight = (int)(_bitmap.PixelHeight * ratio);

                return ExtendedImage.Resize(_bitmap, desWidth, desHeight, _resizer);
            }
            else
            {
                return _bitmap;
            }
        }
    }
}
