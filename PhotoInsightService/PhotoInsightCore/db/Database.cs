using System;
using System.IO;
using System.Linq;
using EverythingNet.Core;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.Properties;

namespace PhotoInsightCore.db
{
   /// <summary>
   /// The index of the images that Everything finds. The file is opened for each operation, so
   /// the desktop app can read it in between.
   /// </summary>
   public class Database
   {
      private readonly DatabaseLoader loader;
      private readonly IThumbnailCache thumbnailCache;
      private readonly IRemovableDiskDetector removableDiskDetector;
      private long minimumImageSize;
      private bool fullUpdate;

      public Database(DatabaseLoader loader, IThumbnailCache thumbnailCache, IRemovableDiskDetector removableDiskDetector, long minimumImageSize)
      {
         this.loader = loader;
         this.thumbnailCache = thumbnailCache;
         this.removableDiskDetector = removableDiskDetector;
         this.minimumImageSize = minimumImageSize;
      }

      /// <summary>
      /// The next General pass rebuilds every row's thumbnail.
      /// </summary>
      public void ScheduleFullUpdate()
      {
         fullUpdate = true;
      }

      /// <summary>
      /// Each operation takes the current MinimumImageSize, which the settings server may have
      /// changed since the service started.
      /// </summary>
      public void Update(DatabaseOperation operation)
      {
         minimumImageSize = Settings.Default.MinimumImageSize;

         using (var database = loader.Open())
         {
            var images = database.GetCollection<ImageRow>(ImageRow.Collection);
            switch (operation)
            {
               case DatabaseOperation.General:
                  var rebuild = fullUpdate;
                  fullUpdate = false;
                  foreach (var file in Everything.Search(Settings.Default.FileTypes.Cast<string>()).Where(x => Qualifies(x.FullName, x.Length)))
                  {
                     var row = images.FindOne(x => x.Path == file.FullName);
                     if (rebuild || row == null || row.Size != file.Length || row.Modified != file.LastWriteTimeUtc.Ticks)
                     {
                        thumbnailCache.Add(file.FullName);
                     }

                     row = row ?? new ImageRow { Path = file.FullName };
                     row.Size = file.Length;
                     row.Modified = file.LastWriteTimeUtc.Ticks;
                     row.Checked = true;
                     images.Upsert(row);
                  }

                  DeleteUnchecked(images);
                  break;
               case DatabaseOperation.MarkImagesInDbAsUnchecked:
                  foreach (var row in images.FindAll().ToList())
                  {
                     row.Checked = false;
                     images.Update(row);
                  }

                  break;
               case DatabaseOperation.MarkAndDeleteUnchecked:
                  DeleteUnchecked(images);
                  break;
            }
         }
      }

      /// <summary>
      /// Deletes the rows, with their thumbnails, that are unchecked or no longer qualify, but
      /// keeps those whose removable drive is only disconnected.
      /// </summary>
      private void DeleteUnchecked(LiteDB.ILiteCollection<ImageRow> images)
      {
         foreach (var row in images.FindAll().ToList())
         {
            if (removableDiskDetector.IsDisconnected(row.Path))
            {
               continue;
            }

            var file = new FileInfo(row.Path);
            if (!row.Checked || !file.Exists || !Qualifies(row.Path, file.Length))
            {
               images.Delete(row.Id);
               thumbnailCache.Remove(row.Path);
            }
         }
      }

      /// <summary>
      /// Its type is one of FileTypes, it lies under no excluded directory or volume and, with
      /// OnlySaveExceedingImages, it is larger than MinimumImageSize.
      /// </summary>
      private bool Qualifies(string path, long size)
      {
         var settings = Settings.Default;
         var extension = Path.GetExtension(path).TrimStart('.');
         return settings.FileTypes.Cast<string>().Any(x => string.Equals(x.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
            && !settings.ExcludedDirectories.Cast<string>().Concat(settings.ExcludedVolumes.Cast<string>()).Any(x => IsUnder(path, x))
            && (!settings.OnlySaveExceedingImages || size > minimumImageSize);
      }

      private static bool IsUnder(string path, string folder)
      {
         return path.StartsWith(folder.TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
      }
   }
}
