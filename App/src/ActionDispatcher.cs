/*
 * Runs queued actions one at a time on the thread that calls Run, until Stop is called. Enqueue
 * adds an action and sets the event that wakes the loop. Stop sets the flag, drops any pending
 * actions and sets the event so a waiting loop rechecks the flag and leaves. Exceptions are
 * swallowed so that one failing action does not end the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

internal sealed class ActionDispatcher
{
  /// <summary>
  /// Holds 1 while stopped and 0 while running; it is read and written through Interlocked, so
  /// every thread sees a whole value.
  /// </summary>
  private long stopped;
  private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
  private readonly AutoResetEvent signal = new AutoResetEvent(false);

  public ActionDispatcher()
  {
  }

  public bool IsStopped()
  {
    return Interlocked.Read(ref this.stopped) == 1L;
  }

  private void SetStopped(bool value)
  {
    Interlocked.Exchange(ref this.stopped, value ? 1L : 0L);
  }

  public void Enqueue(Action action)
  {
    if (this.IsStopped())
      return;
    this.queue.Enqueue(action);
    this.signal.Set();
  }

  public void Stop()
  {
    if (this.IsStopped())
      return;
    this.SetStopped(true);
    while (!this.queue.IsEmpty)
    {
      Action discarded;
      this.queue.TryDequeue(out discarded);
    }
    this.signal.Set();
  }

  public void Run()
  {
    this.SetStopped(false);
    this.ProcessQueue();
  }

  private void ProcessQueue()
  {
    while (!this.IsStopped())
    {
      try
      {
        // With an empty queue the loop blocks on the event until Enqueue or Stop sets it. After
        // that it drains every queued action before it checks the flag again.
        if (this.queue.IsEmpty)
        {
          this.signal.WaitOne();
        }
        else
        {
          while (true)
          {
            Action next;
            if (this.queue.TryDequeue(out next))
            {
              Action action = next;
              if (action != null)
                action();
            }
            else
              break;
          }
        }
      }
      catch
      {
      }
    }
    this.SetStopped(true);
  }
}
