using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Ellemex.Framework.Toolkit;
using Ellemex.Toolkit.Wpf;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper
{
  public class RecodeBackgroundQueue : IDisposable
  {
    private Dispatcher _dispatcher = null;
    private Thread _thread = null;
    private bool _isDisposed = false;

    private object _locker = new object();
    private Queue<Task> _taskQueue = new Queue<Task>();

    public class TaskParams
    {
      public bool ShowWaitIndicator { get; set; }
      public int WaitIndicatorDelay { get; set; }
      public bool DisableMainView { get; set; }
    }

    public RecodeBackgroundQueue()
    {
      _dispatcher = Dispatcher.CurrentDispatcher;

      // init thread
      _thread = new Thread(ThreadProc);
      _thread.Priority = ThreadPriority.Highest;
      _thread.Start();
    }

    /// <summary>
    /// Job Thread function
    /// </summary>
    private void ThreadProc()
    {
      while (true)
      {
        Task task = null;

        // wait for task
        lock (_locker)
        {
          while (_taskQueue.Count == 0)
            Monitor.Wait(_locker);

          // get next task (dont execute in locked scope)
          task = _taskQueue.Dequeue();
        }

        if (task == null) // exit thread
          break;

        // update task status / executes task
        IsTaskRunning = true;
        task.Run(_dispatcher);
        IsTaskRunning = false;
      }
    }

    /// <summary>
    /// Pending tasks in wait queue (synchronized)
    /// </summary>
    public int PendingTasks
    {
      get
      {
        lock (_locker)
        {
          return _taskQueue.Count;
        }
      }
    }

    /// <summary>
    /// Can be used to see if a task is currently running
    /// </summary>
    public bool IsTaskRunning { get; private set; }

    /// <summary>
    /// Adds a task to the task queue
    /// </summary>
    public void AddTask(Action action, TaskParams tp)
    {
      if (!Locator.Instance.MasterVM.IsAppClosing)
      {
        lock (_locker)
        {
          _taskQueue.Enqueue(new Task(action, tp));
          Monitor.Pulse(_locker);
        }
      }
      else
      {
        action();
      }
    }
    /// <summary>
    /// Waits for all pending tasks to be completed
    /// </summary>
    public void Wait()
    {
      while (PendingTasks > 0 || IsTaskRunning)
      {
        Thread.Sleep(250);
      }
    }

    #region Task

    private class Task
    {
      public Task(Action action, TaskParams tp)
      {
        Action = action;
        Params = tp;
      }

      public Action Action { get; private set; }
      public TaskParams Params { get; private set; }


      /// <summary>
      /// Executes the given task, using the optional execution parameters
      /// </summary>
      public void Run(Dispatcher dispatcher)
      {
        // disable UI
        if (Params.DisableMainView)
        {
          dispatcher.InvokeAccessAction(() => Locator.Instance.MasterVM.EnableMainView = false);
        }

        Timer showIndicatorTimer = null;
        bool showWaitIndicator = true;

        // delay display of wait indicator (e.g. to prevent flickering for short running tasks)
        if (Params.ShowWaitIndicator)
        {
          if (Params.WaitIndicatorDelay > 0)
          {
            showIndicatorTimer = new Timer(o =>
            {
              if (showWaitIndicator)
              {
                // show wait indicator (must be done in UI thread)
                dispatcher.InvokeAccessAction(() => Locator.Instance.MasterVM.ShowWaitIndicator = true);
              }
            }, null, Params.WaitIndicatorDelay, -1);
          }
          else
          {
            // show wait indicator (must be done in UI thread)
            dispatcher.InvokeAccessAction(() => Locator.Instance.MasterVM.ShowWaitIndicator = true);
          }
        }

        // do task work; a failing task is logged, so that the worker thread lives on and the UI is restored
        try
        {
          Action();
        }
        catch (Exception ex)
        {
          Logger.Error("Background task failed: {0}", ex);
        }

        showWaitIndicator = false;

        // dispose wait indicator timer
        if (showIndicatorTimer != null)
          showIndicatorTimer.Dispose();

        // (re-)hide wait indicator
        if (Params.ShowWaitIndicator)
        {
          dispatcher.InvokeAccessAction(() => Locator.Instance.MasterVM.ShowWaitIndicator = false );
        }

        if (Params.DisableMainView)
        {
          dispatcher.InvokeAccessAction(() => Locator.Instance.MasterVM.EnableMainView = true);
        }
      }


    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool releaseManagedResources)
    {
      if (_isDisposed)
        return;

      if (releaseManagedResources)
      {
        if (_thread != null)
        {
          // append null task to exit thread
          lock (_locker)
          {
            _taskQueue.Enqueue(null);
            Monitor.Pulse(_locker);
          }

          _thread.Join(); // wait for thread to exit
          _thread = null;
        }
      }

      _isDisposed = true;
    }

    #endregion

  }
}
