using System;

/// <summary>
/// Runs queued actions on a background thread.
/// </summary>
public abstract class StaDispatcher : IDisposable {
   private ActionDispatcher q;

   /// <summary>
   /// Initializes a new instance of the <see cref="StaDispatcher"/> class.
   /// </summary>
   protected StaDispatcher() {
      this.q = new ActionDispatcher();
      // The thread is set to the multithreaded apartment despite the class name.
      StartThread(System.Threading.ApartmentState.MTA);
   }

   /// <summary>
   /// 初始化new thread.
   /// </summary>
   /// <param name="apartmentState">State of the apartment.</param>
   private void StartThread(System.Threading.ApartmentState apartmentState) {
      // A background thread, so a running loop does not keep the process alive at exit.
      System.Threading.Thread STAThread = new System.Threading.Thread(RunLoop) { IsBackground = true, Priority = System.Threading.ThreadPriority.Normal };
      STAThread.SetApartmentState(apartmentState);
      STAThread.Start();
   }

   /// <summary>
   /// Enqueues the specified action.
   /// </summary>
   /// <param name="action">The action.</param>
   public void Post(Action action) {
      // Null actions are dropped silently.
      if (action == null) return;
      q?.Enqueue(action);
   }

   public virtual void Dispose() {
      // Stops the queue; the thread ends once Run returns.
      q?.Stop();
   }

   /// <summary>
   /// Starts this instance.
   /// </summary>
   private void RunLoop() {
      q.Run();
   }
}
