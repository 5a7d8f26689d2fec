/*
 * Remembers a window's restored rectangle in screen pixels, as two corners plus a show mode, and
 * reapplies it at startup. SaveWindowPos captures these values from a native handle, and
 * XmlSerialize and XmlDeserialize persist them. SafeRestoreWindowPos uses them only when the saved
 * size meets the window's minimum and at least 90% of the rectangle lies on the screens' working
 * areas. Otherwise it keeps the window's own size, shrunk to fit the primary screen.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using Ellemex.Recode.Utilities;
using System.Xml.Linq;
using DrawingRectangle = System.Drawing.Rectangle;
using DrawingPoint = System.Drawing.Point;
using DrawingSize = System.Drawing.Size;
using System.Windows.Forms;

namespace Ellemex.Recode.Helper
{
    public class WindowPos
    {
        #region public Members

        public DrawingPoint TopLeft { get; set; }

        public DrawingPoint BottomRight { get; set; }

        public int ShowMode { get; set; }

        public DrawingRectangle StartupRect 
        {
            get
            {
                // Width and height are corner differences: corners (100,50) and (900,650) give an
                // 800×600 rectangle at (100,50).
                return new DrawingRectangle(this.TopLeft.X, this.TopLeft.Y, this.BottomRight.X - this.TopLeft.X, this.BottomRight.Y - this.TopLeft.Y);
            }
        }
        #endregion public Members

        public WindowPos()
        {
            this.TopLeft = new DrawingPoint(0, 0);
            this.BottomRight = new DrawingPoint(0, 0);
            // Defaults to an empty rectangle at the origin with show mode 1, the same value
            // SaveWindowPos stores in place of 6 and 2.
            this.ShowMode = 1;
        }

        #region XML Serialization

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                                new XAttribute("ShowMode", this.ShowMode),
                                this.TopLeft.WritePoint("TopLeft"),
                                this.BottomRight.WritePoint("BottomRight"));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if(xmlElement != null)
            {
                // ShowMode passes its current value as the default, while both corners are
                // replaced by whatever ReadPoint returns.
                this.ShowMode = xmlElement.GetIntAttribute("ShowMode", this.ShowMode);

                this.TopLeft = xmlElement.ReadPoint("TopLeft");
                this.BottomRight = xmlElement.ReadPoint("BottomRight");
            }
        }

        #endregion
        
        #region Native Window Pos saving

        public void SaveWindowPos(System.IntPtr hwnd)
        {
            NativeMethods.WINDOWPLACEMENT win32Placement = NativeMethods.WINDOWPLACEMENT.Default;
            // If GetWindowPlacement fails, all three values stay as they were.
            if (NativeMethods.GetWindowPlacement(hwnd, ref win32Placement))
            {
                // NormalPosition is the restored rectangle, so it is recorded even while the
                // window is maximized or minimized.
                this.TopLeft = new DrawingPoint(win32Placement.NormalPosition.Left, win32Placement.NormalPosition.Top);
                this.BottomRight = new DrawingPoint(win32Placement.NormalPosition.Right, win32Placement.NormalPosition.Bottom);
                // Show commands 6 and 2 are stored as 1; any other value is kept as is.
                this.ShowMode = (win32Placement.ShowCmd != 6u && win32Placement.ShowCmd != 2u) ? (int)win32Placement.ShowCmd : 1;
            }
        }

        public void SafeRestoreWindowPos(Window window)
        {
            bool useSaveXamlSize = true;
            var desiredStartupRectangle = this.StartupRect;
            if (desiredStartupRectangle.Width >= window.MinWidth &&
                desiredStartupRectangle.Height >= window.MinHeight)
            {
                // Sums the area of the rectangle clipped to each screen's working area. An
                // 1000×800 rectangle (800,000 px) is restored only if at least 720,000 px fall on
                // working areas.
                int sumOfPixelOnScreens = Screen.AllScreens.Select(screen => DrawingRectangle.Intersect(screen.WorkingArea, desiredStartupRectangle).Size) // rectangle clamped to screen
                                                           .Select(size => (int)size.Width * (int)size.Height) // pixels on every screen
                                                           .Sum();

                // Keep the window in startupLocation only if the screen visibility is still at least 90%
                if (sumOfPixelOnScreens >= (0.9 * desiredStartupRectangle.Width * desiredStartupRectangle.Height))
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = desiredStartupRectangle.Left.ConvertPixelToDIU();
                    window.Top = desiredStartupRectangle.Top.ConvertPixelToDIU();
                    window.Width = desiredStartupRectangle.Width.ConvertPixelToDIU();
                    window.Height = desiredStartupRectangle.Height.ConvertPixelToDIU();
                    useSaveXamlSize = false;
                }
            }


            // The fallback keeps the XAML size but clamps each dimension to the primary screen's
            // working area. It moves the window to that edge only for the dimension that was
            // clamped.
            if (useSaveXamlSize)
            {
                var primaryScreenWorkingArea = Screen.PrimaryScreen.WorkingArea;
                var workAreaTopDIU = primaryScreenWorkingArea.Top.ConvertPixelToDIU();
                var workAreaHeightDIU = primaryScreenWorkingArea.Height.ConvertPixelToDIU();
                var workAreaLeftDIU = primaryScreenWorkingArea.Left.ConvertPixelToDIU();
                var workAreaWidthDIU = primaryScreenWorkingArea.Width.ConvertPixelToDIU();

                if (window.Height > workAreaHeightDIU)
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Top = workAreaTopDIU;
                    window.Height = workAreaHeightDIU;
                }

                if (window.Width > workAreaWidthDIU)
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = workAreaLeftDIU;
                    window.Width = workAreaWidthDIU;
                }
            }
        }

        #endregion
    }
}
