using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.License;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
	/// <summary>
	/// A message box dialog that informs the user, that UDF 2.5 support is not available,
	/// and a message saying how that can be changed by installing InCD.
	/// 
	/// Usage of this class:
	/// <code>
	///	var dialog = new XpUdfAccessDlg { Owner = this };
	///	dialog.btnAbort.AddHandler(Button.ClickEvent, new RoutedEventHandler((object sender, RoutedEventArgs e) => { (((FrameworkElement)sender).Parent as Window).Close(); }));
	///	dialog.ShowDialog();
	/// </code>
	/// </summary>
	public partial class XpUdfAccessDlg
	{
		public XpUdfAccessDlg()
		{
			InitializeComponent();

			this.header1.Text = StringLoader.Load("idsInCDReaderNeeded").Replace("InCD", "Ellemex InCD") + (" ") + StringLoader.Load("idsInCDDownload").Replace("InCD", "Ellemex InCD");
		}

		#region Navigation_Handler
		private void DownloadHandler(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			CWebLinkAdapter webLinkAdapter = new CWebLinkAdapter(WebLinkId.WeblinkGlobalEllemexReadWriteEngine, CultureInfo.CurrentUICulture);
			if (webLinkAdapter != null) webLinkAdapter.OpenPage();
			e.Handled = true;
		}
		#endregion Navigation_Handler
	}
}
