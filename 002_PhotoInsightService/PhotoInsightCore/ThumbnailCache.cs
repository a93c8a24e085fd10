using System;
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
      private int maxCachSizeInMb;

      public int MaxCachSizeInMb
      {
         get { return maxCachSizeInMb; }
         set
         {
            maxCachSizeInMb = value;
            Trim();
         }
      }

      public void Add(string imagePath)
      {
         try
         {
            using (var image = Image.FromFile(imagePath))
            {
               var scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(image.Width, image.Height));
               using (var thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
               {
                  Directory.CreateDirectory(folder);
                  thumbnail.Save(GetPath(imagePath), ImageFormat.Jpeg);
               }
            }
         }
         catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
         {
            // GDI+ reports a file it can't decode as OutOfMemoryException.
            Logger.Warn($"No thumbnail for {imagePath}: {e.Message}");
            return;
         }

         Trim();
      }

      public void Remove(string imagePath)
      {
         var path = GetPath(imagePath);
         if (File.Exists(path))
         {
            File.Delete(path);
         }
      }

      private void Trim()
      {
         if (!Directory.Exists(folder))
         {
            return;
         }

         var files = new DirectoryInfo(folder).GetFiles().OrderBy(x => x.LastWriteTimeUtc).ToList();
         var size = files.Sum(x => x.Length);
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
            return Path.Combine(folder, BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(imagePath))).Replace("-", string.Empty) + ".jpg");
         }
      }
   }
}
