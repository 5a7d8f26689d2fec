/*
 * Wait dialog that runs an operation on a separate thread once it is loaded and closes itself when
 * Start returns or throws. Its owner is the main window, and it is its own DataContext. The bound
 * abort command forwards to the operation's Abort.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Recode.Helper;
using System.Windows.Input;
using System.Threading;

namespace Ellemex.Recode.Dialogs
{
	/// <summary>
	/// Interaction logic for GenericProgressWaitDlg.xaml
	/// </summary>
	public partial class GenericProgressWaitDlg 
	{
		public global::CommonContracts.IProgressedOperation ProgressedOperation { get; private set; }
		public String Message { get; private set; }

		public GenericProgressWaitDlg(global::CommonContracts.IProgressedOperation progressedOperation, string title, string message)
		{
			InitializeComponent();

			Message = message;
			Title = title;

			ProgressedOperation = progressedOperation;

			Owner = Application.Current.MainWindow;
			this.DataContext = this;

			this.Loaded += new RoutedEventHandler(ContentAnalisysWaitDlg_Loaded);
		}

		#region Commands
		public ICommand AbortOperationCommand
		{
			// A new command object is created on each read; executing it calls Abort on
			// ProgressedOperation, which must not be null.
			get { return new Ellemex.Recode.Helper.RelayCommand(param => ProgressedOperation.Abort()); }
		}

		#endregion Commands

		#region Private-Members
		void ContentAnalisysWaitDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// With a null operation nothing runs and the dialog does not close itself.
			if (ProgressedOperation != null)
			{
				// do opeation in background
				Thread thread = new Thread(new ThreadStart(() =>
					{
						try
						{
							// Any exception from Start is swallowed; the finally block still
							// closes the dialog.
							ProgressedOperation.Start();
						}
						catch (Exception)
						{
						}
						finally
						{
							// Close must run on the UI thread, so it is queued through the
							// Dispatcher rather than called from the worker thread.
							Dispatcher.BeginInvoke(new Action(() => this.Close()));
						}
				}));
				// A new Thread is a foreground thread by default, so it keeps the process alive
				// until Start returns.
				thread.Start();
			}
		}
		#endregion Private-Members
	}
}
