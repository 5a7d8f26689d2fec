// Stand-in for the maker's WPF application framework (about box); not the real library.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Framework.Wpf.UI
{
    /// <summary>
    /// A plain window showing the product name and version of the running program.
    /// </summary>
    public class AboutBox : Window
    {
        public AboutBox()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version.ToString();

            Title = "About " + product;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var ok = new Button { Content = "OK", MinWidth = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
            ok.Click += (sender, e) => Close();

            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock { Text = product, FontSize = 18, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = "Version " + version, Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
