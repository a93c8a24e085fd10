using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using PhotoInsightCore.db;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.Properties;
using PhotoInsightCore.Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The service's database, thumbnails and settings, of the tests' own, and images to index.
    /// </summary>
    public static class Files
    {
        public static string DatabasePath => Helper.GetDatabasePath(Settings.Default.DatabaseName);

        public static string Thumbnails => Path.ChangeExtension(DatabasePath, "thumbnails");

        /// <summary>
        /// No database, no thumbnails, default settings, and a new folder for EVERYTHING_FOLDERS.
        /// The database name is the tests' own, in memory: no settings upgrade may reload it.
        /// </summary>
        public static string Fresh()
        {
            Settings.Default["DatabaseName"] = "NorraTiaTests.db";
            Helper.CreateSharedFolders(Path.GetDirectoryName(DatabasePath), true);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(DatabasePath), Path.GetFileNameWithoutExtension(DatabasePath) + "*.db"))
            {
                File.Delete(file);
            }

            if (Directory.Exists(Thumbnails))
            {
                Directory.Delete(Thumbnails, true);
            }

            new SettingsServer(0).ResetSettings();
            Settings.Default.UpgradeRequired = false;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norratia_" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("EVERYTHING_FOLDERS", folder);
            return folder;
        }

        /// <summary>
        /// An image of random pixels, so that its JPEG keeps about its pixel count in bytes.
        /// </summary>
        public static string Image(string folder, string name, int size = 64)
        {
            var random = new Random(name.GetHashCode());
            var path = Path.Combine(Directory.CreateDirectory(folder).FullName, name);
            using (var bitmap = new Bitmap(size, size))
            {
                for (int x = 0; x < size; x++)
                {
                    for (int y = 0; y < size; y++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    }
                }

                bitmap.Save(path, Path.GetExtension(name) == ".png" ? ImageFormat.Png : Path.GetExtension(name) == ".bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg);
            }

            return path;
        }

        public static string[] Rows()
        {
            using (var database = new DatabaseLoader(new IDatabaseUpgrader[0]).Open())
            {
                return database.GetCollection<ImageRow>(ImageRow.Collection).FindAll().Select(x => x.Path).OrderBy(x => x).ToArray();
            }
        }

        public static int ThumbnailCount => Directory.Exists(Thumbnails) ? Directory.GetFiles(Thumbnails).Length : 0;

        public static void Eventually(Func<bool> condition)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < 200, "timed out");
                Thread.Sleep(100);
            }
        }
    }
}
