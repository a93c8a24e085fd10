// Stand-in for the restart and recovery part of the Windows API Code Pack, which no registry here
// serves: only the members the service calls. On Windows, Windows Error Reporting calls the
// registered recovery callback when the process is about to die of an unhandled exception; here
// the AppDomain's UnhandledException event does the same.
using System;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
   public delegate int RecoveryCallback(object state);

   public class RecoveryData
   {
      public RecoveryData(RecoveryCallback callback, object state)
      {
         Callback = callback;
         State = state;
      }

      public RecoveryCallback Callback { get; }

      public object State { get; }
   }

   public class RecoverySettings
   {
      public RecoverySettings(RecoveryData data, int pingInterval)
      {
         RecoveryData = data;
         PingInterval = pingInterval;
      }

      public RecoveryData RecoveryData { get; }

      /// <summary>
      /// Milliseconds within which the callback must report progress.
      /// </summary>
      public int PingInterval { get; }
   }

   public static class ApplicationRestartRecoveryManager
   {
      private static RecoverySettings registered;

      public static void RegisterForApplicationRecovery(RecoverySettings settings)
      {
         if (registered == null)
         {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => registered.RecoveryData.Callback(registered.RecoveryData.State);
         }

         registered = settings;
      }

      /// <summary>
      /// Whether the user cancelled the recovery: no one can here.
      /// </summary>
      public static bool ApplicationRecoveryInProgress()
      {
         return false;
      }

      public static void ApplicationRecoveryFinished(bool success)
      {
      }
   }
}
