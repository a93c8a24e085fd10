/*
 * Declares the seams between the service's parts. The database drives the thumbnail cache and asks
 * the removable-disk detector; the settings server raises DatabaseSettingsChanged, which the
 * Everything disk management listens to; and the client reports status to the desktop app.
 */
using System;
using PhotoInsightCore.db;
using PhotoInsightCore.Feedback;
using PhotoInsightCore.Servers;

namespace PhotoInsightCore.Interfaces
{
   public interface IThumbnailCache
   {
      /// <summary>
      /// Setting this in ThumbnailCache trims the folder at once to the new limit.
      /// </summary>
      int MaxCachSizeInMb { get; set; }

      void Add(string imagePath);

      void Remove(string imagePath);
   }

   public interface IDatabase
   {
      void Update(DatabaseOperation operation);

      void ScheduleFullUpdate();
   }

   public interface IRemovableDiskDetector
   {
      void Start();

      /// <summary>
      /// True when the path lies on a removable drive seen earlier and not connected now.
      /// </summary>
      bool IsDisconnected(string path);
   }

   public interface IEverythingDiskManagement
   {
      event Action<string> NetworkShareReindexed;
   }

   public interface ISettingsServer
   {
      event Action<DatabaseSettings> DatabaseSettingsChanged;

      void Start();

      void Stop();

      void ResetSettings();
   }

   public interface ILicenseServer
   {
      event Action<LicenseMessage> LicenseChanged;

      void Start();

      void Stop();
   }

   public interface IServiceServer
   {
      void Start();
   }

   public interface IServiceClient
   {
      void UpdateStatus(ServiceStatus.Operation operation);
   }
}
