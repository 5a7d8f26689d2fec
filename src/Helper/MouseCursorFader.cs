using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper
{
	/// <summary>
	/// This class hides the mouse cursor if the mouse is at rest for a time.
	/// 
	/// The component needs to be enabled (by setting the IsEnabled property to true).
	/// To add an owner (a windows that holds the mouse cursor) call the AddOwner method.
	/// 
	/// Once an owner is added, there is no need anymore to remove that owner; it will be
	/// removed automatically if the respective window is unloaded.
	/// </summary>
	public static class MouseCursorFader
	{
		/// <summary> Timer that hides the cursor once it has been at rest long enough. </summary>
		private static readonly DispatcherTimer timer;

		/// <summary> Whether the component is enabled, or not. </summary>
		private static bool isEnabled;

		/// <summary> The windows that should support auto hiding. </summary>
		private static readonly Collection<FrameworkElement> owners = new Collection<FrameworkElement>();

		/// <summary> Whether a context menu is open (which disables fading the cursor). </summary>
		private static bool isContextMenuOpen;

		/// <summary> Whether the cursor is over an owner, or not. </summary>
		private static bool isMouseOverOwner;

		/// <summary> Time until the cursor is hidden, in seconds. </summary>
		private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(3.0);

		/// <summary> Whether the cursor is hidden, or not. </summary>
		private static bool isCursorHidden;

		/// <summary>
		/// Changes to the constructor, may require changes to the Application factory and dependency container.
		/// </summary>
		static MouseCursorFader()
		{
			// Used to auto hide the cursor after some time.
			timer = new DispatcherTimer(TIMEOUT, DispatcherPriority.Background, timer_Tick, Dispatcher.CurrentDispatcher);

			// React on loading application windows in order to globally listen for window events.
			EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(Window_Loaded));
			EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.UnloadedEvent, new RoutedEventHandler(Window_Unloaded));
			EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.OpenedEvent, new RoutedEventHandler(ContextMenu_Opened));
			EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.ClosedEvent, new RoutedEventHandler(ContextMenu_Closed));

			// Hook already loaded windows.
			foreach (Window window in App.Current.Windows)
			{
				window.Loaded += Window_Loaded;
				window.Unloaded += Window_Unloaded;
				if (window.IsLoaded)
					Window_Loaded(window, null);
			}

			// Restart the hide timer once.
			Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => Reset()));
		}

		/// <summary>
		/// Adds an owner checked for fading. If the component is disabled and the
		/// owner is already visible it is enabled. If the component is disabled but
		/// the owner is not visible, it cannot be enabled.
		/// </summary>
		/// <param name="value">The owner to add.</param>
		public static void AddOwner(FrameworkElement value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			value.Unloaded += owner_Unloaded;
			value.GotFocus += owner_GotFocus;
			owners.Add(value);

			IsEnabled = owners.Any(item => item.IsLoaded);

			Reset();
		}

		/// <summary>
		/// Gets or sets whether the component is enabled. If it is disabled the cursor cannot be hidden.
		/// </summary>
		public static bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					Reset();
				}
			}
		}

		/// <summary>
		/// Whether a context menu currently is displayed.
		/// </summary>
		public static bool IsContextMenuOpen
		{
			get { return isContextMenuOpen; }
		}

		/// <summary>
		/// Shows the cursor and resets the timer.
		/// </summary>
		private static void Reset()
		{
			if (isEnabled && isMouseOverOwner && !isContextMenuOpen)
				Restart(timer);
			else
				timer.Stop();

			ShowCursor();
		}

		/// <summary>
		/// Unsets the owner if the owner is unloaded.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void owner_Unloaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement owner = sender as FrameworkElement;
			if (owner != null)
			{
				owner.Unloaded -= owner_Unloaded;
				owner.GotFocus -= owner_GotFocus;
				owners.Remove(owner);
			}

			IsEnabled = owners.Any(item => item.IsLoaded);
		}

		/// <summary>
		/// Sets the owner when the owner gets focus. This is also necessary, because the hider doesn't otherwise
		/// receive mouse move events if the respective window doesn't have focus.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void owner_GotFocus(object sender, RoutedEventArgs e)
		{
			isMouseOverOwner = true;
			IsEnabled = true;
		}

		/// <summary>
		/// Sets this instance as mouse move event handler of the loaded window in order to handle mouse events.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Window window = (Window)sender;
			window.MouseMove += window_AnyMouseEvent;
			window.MouseDown += window_AnyMouseEvent;
			window.PreviewMouseMove += window_AnyMouseEvent;
			window.PreviewMouseDown += window_AnyMouseEvent;
		}

		/// <summary>
		/// Removes this instance as mouse move event handler of the unloaded window.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			Window window = (Window)sender;
			window.MouseMove -= window_AnyMouseEvent;
			window.MouseDown -= window_AnyMouseEvent;
			window.PreviewMouseMove -= window_AnyMouseEvent;
			window.PreviewMouseDown -= window_AnyMouseEvent;
		}

		/// <summary>
		/// Indicates whether the mouse cursor is over an owner, or not.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void window_AnyMouseEvent(object sender, MouseEventArgs e)
		{
			try
			{
				// This is necessary because of an unhandled ObjectDeposedException which reads like:
				// "Object name: 'Window'" and 'VisualParent == null'.
				isMouseOverOwner = owners.Any(item => item.IsAncestorOf((DependencyObject)e.OriginalSource));
			}
			catch (InvalidOperationException)
			{
				// Ignored.
			}
			Reset();
		}

		/// <summary>
		/// Invoked when an open context menu is closed. Resets the cursor.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void ContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			isContextMenuOpen = false;
			Reset();
		}

		/// <summary>
		/// Invoked when a context menu gets open. Resets the cursor.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			isContextMenuOpen = true;
			Reset();
		}

		/// <summary>
		/// Auto hides the mouse cursor after some time.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="e">Event arguments.</param>
		private static void timer_Tick(object sender, EventArgs e)
		{
			HideCursor();
			timer.Stop();
		}

		/// <summary>
		/// Restarts the given auto hide timer.
		/// </summary>
		/// <param name="timer">The hide timer.'</param>
		private static void Restart(this DispatcherTimer timer)
		{
			timer.Stop();
			timer.Start();
		}

		/// <summary>
		/// Shows the mouse cursor. Does nothing if the cursor is already visible.
		/// </summary>
		public static void ShowCursor()
		{
			Trace.Assert(App.Current.Dispatcher.CheckAccess(), "Consider to show the cursor in the UI thread.");
			if (isCursorHidden)
				isCursorHidden = NativeMethods.ShowCursor(true) < 0;
		}

		/// <summary>
		/// Hides the mouse cursor. Does nothing if the cursor is already hidden.
		/// </summary>
		public static void HideCursor()
		{
			Trace.Assert(App.Current.Dispatcher.CheckAccess(), "Consider to hide the cursor in the UI thread.");
			if (!isCursorHidden)
				isCursorHidden = NativeMethods.ShowCursor(false) < 0;
		}
	}
}
