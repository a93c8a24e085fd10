// Stand-in for EverythingNet, the client of the Everything search engine, which no registry here
// serves: only what the service calls. Everything indexes the local volumes; here the folders in
// the environment variable EVERYTHING_FOLDERS (a path-separator list) stand for them, plus the
// folders (network shares) handed over with AddFolder. A search walks those folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EverythingNet.Core
{
   public static class EverythingState
   {
      /// <summary>
      /// The date format of the results; it is process-wide.
      /// </summary>
      public static string DateFormatOverride { get; set; }
   }

   public static class Everything
   {
      private static readonly HashSet<string> Folders = new HashSet<string>();

      public static void AddFolder(string path)
      {
         lock (Folders) Folders.Add(path);
      }

      public static void RemoveFolder(string path)
      {
         lock (Folders) Folders.Remove(path);
      }

      /// <summary>
      /// Every file under the indexed folders whose extension (without the dot) is one of these.
      /// </summary>
      public static IEnumerable<FileInfo> Search(IEnumerable<string> extensions)
      {
         var wanted = new HashSet<string>(extensions.Select(x => x.TrimStart('.')), StringComparer.OrdinalIgnoreCase);
         string[] folders;
         lock (Folders)
         {
            folders = (Environment.GetEnvironmentVariable("EVERYTHING_FOLDERS") ?? string.Empty)
               .Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries).Concat(Folders).Distinct().ToArray();
         }

         return folders.Where(Directory.Exists)
            .SelectMany(x => new DirectoryInfo(x).EnumerateFiles("*", SearchOption.AllDirectories))
            .Where(x => wanted.Contains(x.Extension.TrimStart('.')))
            .ToList();
      }
   }
}
