/*
 * Drives the main window's taskbar progress indicator. ShowTaskbarProgress is a scope that starts
 * normal progress at zero and, on Dispose, sets it to full and hides it. It can optionally marshal
 * both steps to a given dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Shell;

namespace Ellemex.Recode.Helper
{
  public class Taskbar : Singleton<Taskbar>
  {
    /// <summary>
    /// Creates the TaskbarItemInfo on first access. With no application or main window, the getters
    /// return defaults and the setters do nothing.
    /// </summary>
    protected TaskbarItemInfo TaskbarItemInfo
    {
      get
      {
        // App.Current == null when shutting down the application
        if (App.Current != null && App.Current.MainWindow != null)
          return App.Current.MainWindow.TaskbarItemInfo ?? (App.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo());
        return null;
      }
    }

    public TaskbarItemProgressState ProgressState
    {
      get { return TaskbarItemInfo == null ? TaskbarItemProgressState.None : TaskbarItemInfo.ProgressState; }
      set { if (TaskbarItemInfo != null) TaskbarItemInfo.ProgressState = value; }
    }

    public double Progress
    {
      get { return TaskbarItemInfo == null ? 0 : TaskbarItemInfo.ProgressValue; }
      set { if (TaskbarItemInfo != null) TaskbarItemInfo.ProgressValue = value; }
    }
  }

  public sealed class ShowTaskbarProgress : IDisposable
  {
    private System.Windows.Threading.Dispatcher Dispatcher { get; set; }

    public ShowTaskbarProgress(System.Windows.Threading.Dispatcher dispatcher = null)
    {
      Dispatcher = dispatcher;

      Do(() =>
        {
          Taskbar.Instance.Progress = 0;
          Taskbar.Instance.ProgressState = TaskbarItemProgressState.Normal;
        });
    }

    /// <summary>
    /// Without a dispatcher the action runs synchronously, so the caller must then be on the UI
    /// thread that owns the main window.
    /// </summary>
    private void Do(Action action)
    {
      if (Dispatcher != null)
        Dispatcher.BeginInvoke(action);
      else
        action();
    }

    public void Dispose()
    {
      Do(() =>
        {
          Taskbar.Instance.Progress = 1;
          Taskbar.Instance.ProgressState = TaskbarItemProgressState.None;
        });
    }
  }
}
