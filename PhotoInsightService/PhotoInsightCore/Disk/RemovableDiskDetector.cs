/*
 * Polls removable drives on a timer and remembers every root ever seen, so that a path can be
 * recognised as lying on a drive that was connected before but is missing now. The seen set and
 * the connected array are shared by the timer thread and callers, and one lock guards both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.Disk
{
   /// <summary>
   /// Watches the removable drives, so that the images of one that is only disconnected keep
   /// their rows.
   /// </summary>
   public class RemovableDiskDetector : IRemovableDiskDetector
   {
      private readonly HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      private string[] connected = new string[0];
      private Timer timer;

      public void Start()
      {
         // A due time of 0 scans at once, then every 5000 ms.
         timer = new Timer(_ => Scan(), null, 0, 5000);
      }

      public bool IsDisconnected(string path)
      {
         lock (seen)
         {
            // For example, with seen {E:\, F:\} and connected {F:\}, a path starting with E:\
            // counts as disconnected.
            return seen.Except(connected, StringComparer.OrdinalIgnoreCase).Any(x => path.StartsWith(x, StringComparison.OrdinalIgnoreCase));
         }
      }

      private void Scan()
      {
         var drives = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady).Select(x => x.RootDirectory.FullName).ToArray();
         lock (seen)
         {
            connected = drives;
            seen.UnionWith(drives);
         }
      }
   }
}
