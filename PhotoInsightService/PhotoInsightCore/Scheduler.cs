/*
 * Wraps a threading timer that calls the action immediately on Start and then every given number
 * of seconds until Stop. Any exception is logged rather than rethrown, so one failure does not end
 * later runs.
 */
using System;
using System.Threading;
using NLog;

namespace PhotoInsightCore
{
   /// <summary>
   /// Runs the action on a timer while started: at once, then every period.
   /// </summary>
   public class Scheduler : IDisposable
   {
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      private readonly Action action;
      private readonly TimeSpan period;
      private readonly Timer timer;

      public Scheduler(Action action, int seconds)
      {
         this.action = action;
         period = TimeSpan.FromSeconds(seconds);
         // Created with no due time, so nothing runs before Start.
         timer = new Timer(_ => Run());
      }

      public bool IsStarted { get; private set; }

      public void Start()
      {
         IsStarted = true;
         timer.Change(TimeSpan.Zero, period);
      }

      public void Stop()
      {
         IsStarted = false;
         // An infinite due time and period halt the callbacks; Dispose calls this before releasing
         // the timer.
         timer.Change(Timeout.Infinite, Timeout.Infinite);
      }

      public void Dispose()
      {
         Stop();
         timer.Dispose();
      }

      private void Run()
      {
         try
         {
            action();
         }
         catch (Exception e)
         {
            Logger.Error(e, "Scheduled work failed");
         }
      }
   }
}
