// Stand-in for the maker's burn dialogs (Ellemex.Framework.Burn.UI): plain windows showing the disc info of the
// disc folder recorder and erasing its disc; not the real library.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.UI
{
    /// <summary>
    /// Two plain WPF windows for one recorder. The info window uses the context's target device, or
    /// else the engine's current device. It refreshes that device and fills a text block from the
    /// disc in it. The erase window adds a status line and an Erase button above Close; the button
    /// is disabled without a device, and after erasing it rereads the info.
    /// </summary>
    public class DiscInfoDialogWindow : Window
    {
        private readonly TextBlock info = new TextBlock { Margin = new Thickness(12) };

        public DiscInfoDialogWindow(BurnEngine engine, BurnContext context)
        {
            Title = "Disc Info";
            Device = context.TargetDevice ?? engine.Devices.CurrentItem;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Body = new StackPanel();
            Body.Children.Add(info);
            var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            Body.Children.Add(close);
            Content = Body;
            ShowInfo();
        }

        protected OpticalDevice Device { get; private set; }

        protected StackPanel Body { get; private set; }

        protected void ShowInfo()
        {
            if (Device == null)
            {
                info.Text = "No recorder found.";
                return;
            }

            Device.Refresh();
            var disc = Device.CurrentDiscInDrive;
            info.Text = "Recorder: " + Device.ProductName + "\n" + (disc == null
                ? "Disc: unusable (the disc folder cannot be written)"
                : string.Format(CultureInfo.CurrentCulture,
                                "Disc: {0}, {1}\nCapacity: {2:0.00} GB\nUsed: {3:0.00} GB\nFree: {4:0.00} GB\nWrite speeds: {5}",
                                MediaName(disc.MediaType), disc.IsBlank ? "blank" : "written",
                                disc.CapacityBytes / 1e9, disc.UsedBytes / 1e9, disc.FreeBytes / 1e9,
                                string.Join(", ", disc.LogicalWriteSpeeds) + "x"));
        }

        private static string MediaName(BurnAPIMediaType type)
        {
            return type == BurnAPIMediaType.BMT_DVD_PLUS_RW ? "DVD+RW" : type.ToString();
        }
    }

    public class EraseDiscDialogWindow : DiscInfoDialogWindow
    {
        public EraseDiscDialogWindow(BurnEngine engine, BurnContext context)
            : base(engine, context)
        {
            Title = "Erase Disc";
            var status = new TextBlock { Margin = new Thickness(12, 0, 12, 0) };
            var erase = new Button { Content = "Erase", IsDefault = true, MinWidth = 80, Margin = new Thickness(12, 12, 12, 0), HorizontalAlignment = HorizontalAlignment.Right };
            erase.IsEnabled = Device != null;
            erase.Click += (s, e) =>
            {
                status.Text = Device.Erase() ? "The disc has been erased." : "The disc cannot be erased.";
                ShowInfo();
            };
            Body.Children.Insert(1, status);
            Body.Children.Insert(1, erase);
        }
    }
}
