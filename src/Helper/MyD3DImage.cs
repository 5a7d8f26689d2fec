using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Helper class for media player. This class copies the back buffer
    /// of the Direct3D surface into a WPF writeable bitmap.
    /// </summary>
    internal sealed class MyD3DImage : D3DImage
    {
        public void CopyBackBuffer(ref WriteableBitmap bitmap)
        {
            // Create a copy of the back buffer
            BitmapSource windowsbmp = base.CopyBackBuffer();

            if (windowsbmp != null)
            {
                //Recreate WriteableBitmap if the size is different
                if (bitmap == null || bitmap.Width != (int)windowsbmp.Width || bitmap.Height != (int)windowsbmp.Height)
                    bitmap = new WriteableBitmap((int)windowsbmp.Width, (int)windowsbmp.Height, windowsbmp.DpiX, windowsbmp.DpiY, windowsbmp.Format, windowsbmp.Palette);

                //Copy the pixels from the BackBuffer to the WriteableBitmap
                Int32Rect rect = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
                bitmap.Lock();

                windowsbmp.CopyPixels(rect, bitmap.BackBuffer, bitmap.BackBufferStride * bitmap.PixelHeight, bitmap.BackBufferStride);

                bitmap.AddDirtyRect(rect);
                bitmap.Unlock();
            }
        }
    }
}
