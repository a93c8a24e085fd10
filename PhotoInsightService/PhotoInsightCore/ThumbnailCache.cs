/*
 * Keeps one JPEG thumbnail per image path, named by the MD5 hex of the path, and tracks the
 * folder's total bytes in a running count. Add, Remove and the limit setter share one lock. Once
 * the count passes the limit, Trim recounts from disk and deletes files by oldest last write time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NLog;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.Properties;

namespace PhotoInsightCore
{
   /// <summary>
   /// JPEG thumbnails of the indexed images, in a folder beside the database. Past MaxCachSizeInMb
   /// the oldest are deleted.
   /// </summary>
   public class ThumbnailCache : IThumbnailCache
   {
      private const int ThumbnailSize = 256;

      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      private readonly string folder = Path.ChangeExtension(Helper.GetDatabasePath(Settings.Default.DatabaseName), "thumbnails");
      private readonly object gate = new object();
      private int maxCachSizeInMb;
      /// <summary>
      /// A value of -1 means not counted yet; Size then sums the folder once.
      /// </summary>
      private long size = -1;

      public int MaxCachSizeInMb
      {
         get { return maxCachSizeInMb; }
         set
         {
            lock (gate)
            {
               maxCachSizeInMb = value;
               Trim();
            }
         }
      }

      public void Add(string imagePath)
      {
         var path = GetPath(imagePath);
         lock (gate)
         {
            try
            {
               // The length of the thumbnail being overwritten, subtracted below so that a rebuilt
               // image is not counted twice.
               var replaced = Length(path);
               using (var image = Image.FromFile(imagePath))
               {
                  // The scale caps the longer side at 256 and never enlarges: a 4000x3000 image
                  // gives 0.064, so 256x192, while a 200x100 image keeps 1.0.
                  var scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(image.Width, image.Height));
                  using (var thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                  {
                     Directory.CreateDirectory(folder);
                     thumbnail.Save(path, ImageFormat.Jpeg);
                  }
               }

               // For example, a count of 10,000 bytes, with a 3,000-byte thumbnail replaced by a
               // 4,000-byte one, gives 11,000.
               size = Size() + Length(path) - replaced;
            }
            catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
            {
               // GDI+ reports a file it can't decode as OutOfMemoryException.
               Logger.Warn($"No thumbnail for {imagePath}: {e.Message}");
               return;
            }

            // Megabytes become bytes in long arithmetic: 500 gives 524,288,000.
            if (size > maxCachSizeInMb * 1024L * 1024L)
            {
               Trim();
            }
         }
      }

      public void Remove(string imagePath)
      {
         var path = GetPath(imagePath);
         lock (gate)
         {
            if (File.Exists(path))
            {
               size = Size() - Length(path);
               File.Delete(path);
            }
         }
      }

      private static long Length(string path)
      {
         return File.Exists(path) ? new FileInfo(path).Length : 0;
      }

      /// <summary>
      /// The bytes in the folder, counted once and then kept up to date.
      /// </summary>
      private long Size()
      {
         return size >= 0 ? size : Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles().Sum(x => x.Length) : 0;
      }

      private void Trim()
      {
         var files = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles().OrderBy(x => x.LastWriteTimeUtc).ToList() : new List<FileInfo>();
         size = files.Sum(x => x.Length);
         // TakeWhile stops deleting, oldest first, once the count is at or under the limit; a
         // limit of 0 empties the folder.
         foreach (var file in files.TakeWhile(x => size > maxCachSizeInMb * 1024L * 1024L))
         {
            size -= file.Length;
            file.Delete();
         }
      }

      private string GetPath(string imagePath)
      {
         using (var md5 = MD5.Create())
         {
            // The same path text always gives the same 32-hex-digit name, so Add overwrites the
            // file and Remove finds it. Paths that differ only in case get different names.
            return Path.Combine(folder, BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(imagePath))).Replace("-", string.Empty) + ".jpg");
         }
      }
   }
}
