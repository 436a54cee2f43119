using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Imps.Utils
{
    /// <summary>
    /// Image conversions: thumbnails, JPEG re-encoding, Base64, transparency.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// The installed encoder or decoder for the format, or null.
        /// </summary>
        public static ImageCodecInfo GetImageCodecInfo(ImageFormat format)
        {
            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
            {
                if (info.FormatID == format.Guid)
                {
                    return info;
                }
            }
            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageDecoders())
            {
                if (info.FormatID == format.Guid)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Number of frames in the image's time dimension (animated GIF), 1 for a still image.
        /// </summary>
        public static int GetImageFrameCount(Image image)
        {
            foreach (Guid id in image.FrameDimensionsList)
            {
                if (id == FrameDimension.Time.Guid)
                {
                    return image.GetFrameCount(FrameDimension.Time);
                }
            }
            return 1;
        }

        /// <summary>
        /// A new width x height image with the source scaled to fit; keepRatio keeps its aspect
        /// ratio and centres it.
        /// </summary>
        public static Image GetThumbnailImage(Image image, int width, int height, bool keepRatio)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                Rectangle dest = new Rectangle(0, 0, width, height);
                if (keepRatio && image.Width > 0 && image.Height > 0)
                {
                    double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
                    int w = Math.Max(1, (int)(image.Width * scale));
                    int h = Math.Max(1, (int)(image.Height * scale));
                    dest = new Rectangle((width - w) / 2, (height - h) / 2, w, h);
                }
                g.DrawImage(image, dest);
            }
            return bmp;
        }

        public static Image GetThumbnailImage(string path, int width, int height)
        {
            using (Image image = Image.FromFile(path))
            {
                return GetThumbnailImage(image, width, height, true);
            }
        }

        /// <summary>
        /// A size x size image of the source's centred square, scaled.
        /// </summary>
        public static Image GetSquareThumbnailImage(Image image, int size)
        {
            int side = Math.Min(image.Width, image.Height);
            Rectangle src = new Rectangle((image.Width - side) / 2, (image.Height - side) / 2, side, side);
            Bitmap bmp = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(image, new Rectangle(0, 0, size, size), src, GraphicsUnit.Pixel);
            }
            return bmp;
        }

        public static Image GetSquareThumbnailImage(string path, int size)
        {
            using (Image image = Image.FromFile(path))
            {
                return GetSquareThumbnailImage(image, size);
            }
        }

        /// <summary>
        /// As GetSquareThumbnailImage, but null for a null image or when the conversion fails.
        /// </summary>
        public static Image TryGetSquareThumbnailImage(Image image, int size)
        {
            if (image == null)
            {
                return null;
            }
            try
            {
                return GetSquareThumbnailImage(image, size);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the image to the stream as JPEG of the given quality (0-100); on failure the
        /// stream is left empty.
        /// </summary>
        public static void TryGetHighQualifiedJpegStream(Stream stream, Image image, long quality)
        {
            try
            {
                ImageCodecInfo jpeg = GetImageCodecInfo(ImageFormat.Jpeg);
                using (EncoderParameters parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                    image.Save(stream, jpeg, parameters);
                }
            }
            catch (Exception)
            {
                stream.SetLength(0);
            }
        }

        /// <summary>
        /// A copy of the image drawn with the given opacity (0 transparent .. 1 opaque).
        /// </summary>
        public static Image TryGetTransparentImage(Image image, float opacity)
        {
            if (image == null)
            {
                return null;
            }
            try
            {
                Bitmap bmp = new Bitmap(image.Width, image.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    ColorMatrix matrix = new ColorMatrix();
                    matrix.Matrix33 = Math.Max(0f, Math.Min(1f, opacity));
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        attributes.SetColorMatrix(matrix);
                        g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
                            0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The file as an image, or null when it is not one that can be read.
        /// </summary>
        public static Image IsImageFile(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (Image image = Image.FromStream(fs))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A size x size JPEG thumbnail of the image, Base64-encoded.
        /// </summary>
        public static string Image2Base64(Image image, int size)
        {
            using (Image thumb = GetSquareThumbnailImage(image, size))
            using (MemoryStream ms = new MemoryStream())
            {
                thumb.Save(ms, ImageFormat.Jpeg);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Decodes a Base64-encoded image.
        /// </summary>
        public static Image Base64ToImage(string base64)
        {
            byte[] data = Convert.FromBase64String(base64);
            using (MemoryStream ms = new MemoryStream(data))
            using (Image image = Image.FromStream(ms))
            {
                return new Bitmap(image);
            }
        }
    }
}
