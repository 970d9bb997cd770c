/*
 * Converts values to display and storage forms: byte counts to readable sizes, id or string lists
 * to comma-separated SQL IN lists, and images or icons to and from base64 strings. The base64
 * decoders return the supplied default on any failure, while the encoders and file writer let
 * exceptions reach the caller. Image and resize results stay tied to a MemoryStream that is never
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace RalraRex.Utilities
{
    [ComVisible(false)]
    public class Converters
    {

        private const float GB = 1073741824F;
        private const float MB = 1048576F;
        private const float KB = 1024;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private extern static bool DestroyIcon(IntPtr handle);

        public static string autoConvertBytes(Int64 bytes)
        {

            // Get absolute value
            string suffix;
            // The sign is kept as a prefix so the size is computed on the magnitude.
            string prefix = (bytes < 0 ? "-" : "");
            bytes = (bytes < 0 ? -bytes : bytes);
            double readable = bytes;

            // Convert to the appropriate suffix and order of magnitude
            if (bytes >= 0x1000000000000000)
            { // Exabyte
                suffix = "EB";
                readable = (bytes >> 50);
            }
            else if (bytes >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                readable = (bytes >> 40);
            }
            else if (bytes >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                readable = (bytes >> 30);
            }
            else if (bytes >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                // Example: 1,610,612,736 bytes reaches this branch; shifting by 20 gives 1536, and
                // 1536 / 1024 gives "1.5 GB".
                readable = (bytes >> 20);
            }
            else if (bytes >= 0x100000) // Megabyte
            {
                suffix = "MB";
                readable = (bytes >> 10);
            }
            else if (bytes >= 0x400) // Kilobyte
            {
                suffix = "KB";
                // No shift here: 1536 bytes becomes 1.5 after the divide, giving "1.5 KB".
                readable = (bytes);
            }
            else
            {
                // Below 1024 the prefix goes into the format string as a literal, so -5 gives "-5
                // B".
                return bytes.ToString(prefix + "0 B"); // Byte
            }

            // Divide by 1024 to get fractional value
            readable = (readable / 1024);

            // Return formatted number with suffix
            return prefix + readable.ToString("0.## ") + suffix;
        }

        public static string convertBytesToKiloBytes(long bytes)
        {
            double db_Bytes = 0;
            Double.TryParse(bytes.ToString(), out db_Bytes);

            // Math.Round rounds halves to even by default: 1536 bytes (1.5) gives 2, and 2560
            // bytes (2.5) also gives 2.
            int i_Kilobytes = (int)Math.Round(db_Bytes / 1024, 0);
            // Any non-empty file under 1 KB rounds to 0 and is raised to 1, so 100 bytes shows "1
            // KB"; only 0 bytes shows "0 KB".
            if (db_Bytes > 0 && i_Kilobytes == 0)
                i_Kilobytes++;

            // N0 adds culture group separators, for example "2,048 KB".
            return string.Format("{0:N0} KB", i_Kilobytes);
        }

        public static string getCSVFromIdList(List<long> values)
        {
            try
            {
                string inClause = "";
                foreach (long id in values)
                {
                    // Example: [3, 7] builds "3,7," and the trim gives "3,7". An empty list gives
                    // "", and a null list throws and returns "".
                    inClause += id.ToString() + ",";
                }

                inClause = inClause.TrimEnd(',');
                return inClause;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string getCSVFromStringList(List<string> values, bool useQuotes = true)
        {
            try
            {
                string quote = useQuotes ? "'" : "";
                string inClause = "";
                foreach (string id in values)
                {
                    // Example: ["a", "it's"] gives "'a','it''s'". Without quotes, empty entries at
                    // the start or end leave bare commas that the trims remove.
                    inClause += quote + Database.DBUtils.sqliteEscapeString(id) + quote + ",";
                }

                inClause = inClause.TrimStart(',');
                inClause = inClause.TrimEnd(',');
                return inClause;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static Icon iconFromBase64String(string base64Icon, Icon defaultIcon)
        {
            try
            {
                // Bad base64 or bytes that are not an icon both fall through to defaultIcon.
                var iconBytes = Convert.FromBase64String(base64Icon);

                // construct the memory stream with the original icon
                using (var iconStream = new MemoryStream(iconBytes))
                    return new Icon(iconStream);
            }
            catch (Exception)
            {

                return defaultIcon;
            }

        }

        public static Image imageFromBase64String(string base64Image, Image defaultImage)
        {
            try
            {
                var imgBytes = Convert.FromBase64String(base64Image);

                // construct the memory stream with the original image; the stream must stay open
                // for the lifetime of the returned image
                var imageStream = new MemoryStream(imgBytes);
                return Image.FromStream(imageStream);
            }
            catch (Exception)
            {

                return defaultImage;
            }

        }

        public static Bitmap bitmapFromBase64String(string base64Image, Bitmap defaultBitmap)
        {
            try
            {
                var imgBytes = Convert.FromBase64String(base64Image);

                // construct the memory stream with the original image
                using (var imageStream = new MemoryStream(imgBytes))
                    return new Bitmap(Image.FromStream(imageStream));
            }
            catch (Exception)
            {

                return defaultBitmap;
            }

        }

        public static string imageToBase64String(Image image, ImageFormat format)
        {
            // Encodes a Bitmap copy of the image, so the result is a fresh encoding in the given
            // format.
            using (Bitmap realBitmap = new Bitmap(image))
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    realBitmap.Save(memStream, format);
                    var imageData = memStream.ToArray();
                    return Convert.ToBase64String(imageData);
                }
            }



        }

        /// <summary>
        /// Encodes in the image's own format, falling back to PNG when RawFormat is null or an
        /// in-memory bitmap, which has no encoder.
        /// </summary>
        public static string imageToBase64String(Image image)
        {
            return imageToBase64String(image, image.RawFormat == null || image.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : image.RawFormat);
        }

        public static string iconToBase64String(Icon icon)
        {
            using (var iconStream = new MemoryStream())
            {
                // Icon.Save writes ICO bytes, so the string round-trips through
                // iconFromBase64String.
                icon.Save(iconStream);
                var iconData = iconStream.ToArray();
                return Convert.ToBase64String(iconData);
            }
        }

        /// <summary>
        /// Write the .NET Icon object to file
        /// </summary>
        /// <param name="ico">The Icon object</param>
        /// <param name="outputFile">The .ICO file path</param>
        public static void iconToFile(Icon ico, string outputFile)
        {
            // FileMode.Create overwrites any existing file at outputFile.
            using (FileStream fs = new FileStream(outputFile, FileMode.Create))
            {
                ico.Save(fs);
            }
        }

        public static Image resizeImage(Image image, int width, int height)
        {
            // destImage is disposed at the end of this block; the returned image is decoded from
            // its PNG copy so it does not depend on it.
            using (var destImage = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(destImage))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                    // Stretches to exactly width by height, ignoring the source aspect ratio.
                    graphics.DrawImage(image, 0, 0, width, height);
                }
                // the stream must stay open for the lifetime of the returned image
                MemoryStream stream = new MemoryStream();
                destImage.Save(stream, ImageFormat.Png);
                return Image.FromStream(stream);
            }
        }
    }
}
