/*
 * Keeps the Everything index's folder list in step with the configured network shares. The
 * constructor adds every share saved in the settings and then subscribes to the settings server,
 * so that later add or remove operations reach the index and are announced through
 * NetworkShareReindexed.
 */
using System;
using EverythingNet.Core;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.Properties;
using PhotoInsightCore.Servers;

namespace PhotoInsightCore.Disk
{
   /// <summary>
   /// Hands the network shares to Everything: all at start, then each one added or removed.
   /// </summary>
   public class EverythingDiskManagement : IEverythingDiskManagement
   {
      public EverythingDiskManagement(ISettingsServer settingsServer)
      {
         foreach (var share in Settings.Default.NetworkShares)
         {
            Everything.AddFolder(share);
         }

         settingsServer.DatabaseSettingsChanged += OnDatabaseSettingsChanged;
      }

      public event Action<string> NetworkShareReindexed;

      private void OnDatabaseSettingsChanged(DatabaseSettings settings)
      {
         // Every other operation returns early, so NetworkShareReindexed fires only for share
         // changes.
         switch (settings.Op)
         {
            case DatabaseSettings.Operation.AddNetworkShare:
               Everything.AddFolder(settings.Value);
               break;
            case DatabaseSettings.Operation.RemoveNetworkShare:
               Everything.RemoveFolder(settings.Value);
               break;
            default:
               return;
         }

         NetworkShareReindexed?.Invoke(settings.Value);
      }
   }
}
