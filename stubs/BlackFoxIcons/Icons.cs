// A stand-in for the shell icon lookup library (BlackFox.Win32.Icons over shell32 on Windows).
// No shell associations exist here: it draws a plain file icon of the asked size, with a band
// whose colour is taken from the extension so that each file type keeps one look.
using System;
using System.Drawing;

namespace BlackFox.Win32
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Icons
    {
        public enum SystemIconSize
        {
            Large,
            Small
        }

        public static Icon IconFromExtension(string extension, SystemIconSize size)
        {
            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentException("No extension given", "extension");
            }
            int px = size == SystemIconSize.Small ? 16 : 32;
            int hash = 0;
            foreach (char c in extension.ToLowerInvariant())
            {
                hash = hash * 31 + c;
            }
            Color band = Color.FromArgb(255, 64 + (hash & 0x7F), 64 + ((hash >> 7) & 0x7F), 64 + ((hash >> 14) & 0x7F));
            using (Bitmap bmp = new Bitmap(px, px))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    int w = px * 3 / 4, left = (px - w) / 2;
                    g.FillRectangle(Brushes.White, left, 0, w, px - 1);
                    g.DrawRectangle(Pens.Gray, left, 0, w, px - 1);
                    using (SolidBrush brush = new SolidBrush(band))
                    {
                        g.FillRectangle(brush, left + 1, px / 2, w - 1, px / 4);
                    }
                }
                return Icon.FromHandle(bmp.GetHicon());
            }
        }
    }
}
