/*
 * Exercises the database layer against the tests' own database file, which Files.Fresh clears
 * before each test. The tests cover loading with upgraders and validating, General indexing of
 * image folders with thumbnails, the minimum-size rule combined with the mark and mark-and-delete
 * passes, and trimming of the thumbnail cache. NewDatabase builds a Database from a loader with
 * the path-index upgrader, a 500 MB thumbnail cache and a removable-disk detector. Files.Rows and
 * Files.ThumbnailCount read the results back from disk.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using PhotoInsightCore;
using PhotoInsightCore.db;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Properties;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Wraps the real upgrader and counts its Upgrade calls. Version is forwarded so the loader
        /// sees the same target version.
        /// </summary>
        private class CountingUpgrader : IDatabaseUpgrader
        {
            private readonly IDatabaseUpgrader upgrader = new PathIndexUpgrader();

            public int Count;

            public int Version => upgrader.Version;

            public void Upgrade(LiteDatabase database)
            {
                Count++;
                upgrader.Upgrade(database);
            }
        }

        private static Database NewDatabase()
        {
            return new Database(new DatabaseLoader(new[] { new PathIndexUpgrader() }), new ThumbnailCache { MaxCachSizeInMb = 500 }, new RemovableDiskDetector(), 0);
        }

        [Fact]
        public void LoaderUpgradesOnceAndValidatorRejectsNoDatabase()
        {
            Files.Fresh();
            var upgrader = new CountingUpgrader();
            var loader = new DatabaseLoader(new[] { upgrader });

            // No database file exists yet after Fresh, and that still counts as valid.
            Assert.True(DatabaseValidator.IsValid(loader));
            using (var database = loader.Open())
            {
                // After the upgrade the user version is 1. The second insert of the same Path
                // throws, so Path has become unique.
                Assert.Equal(1, database.UserVersion);
                var images = database.GetCollection<ImageRow>(ImageRow.Collection);
                images.Insert(new ImageRow { Path = "/a.jpg" });
                Assert.Throws<LiteException>(() => images.Insert(new ImageRow { Path = "/a.jpg" }));
            }

            // Only one Upgrade runs in total across IsValid and Open.
            Assert.Equal(1, upgrader.Count);

            // Overwrites the file with 16 KB of generated bytes that are not a LiteDB file, which
            // the validator must reject.
            File.WriteAllBytes(Files.DatabasePath, Enumerable.Range(0, 16384).Select(x => (byte)(x * 7)).ToArray());
            Assert.False(DatabaseValidator.IsValid(loader));
        }

        [Fact]
        public void GeneralIndexesQualifyingImagesAndDropsDeletedOnes()
        {
            var folder = Files.Fresh();
            var jpg = Files.Image(folder, "a.jpg");
            var png = Files.Image(Path.Combine(folder, "sub"), "b.png");
            Files.Image(folder, "c.bmp");
            Files.Image(Path.Combine(folder, "excluded"), "d.jpg");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "text");
            var broken = Path.Combine(folder, "broken.jpg");
            File.WriteAllText(broken, "no image");
            Settings.Default.ExcludedDirectories.Add(Path.Combine(folder, "excluded"));
            var database = NewDatabase();

            // Kept are a.jpg, broken.jpg and sub/b.png. c.bmp is left out under default file
            // types, d.jpg sits in an excluded folder and notes.txt is no image. broken.jpg gets a
            // row but no thumbnail.
            database.Update(DatabaseOperation.General);

            Assert.Equal(new[] { jpg, broken, png }, Files.Rows());
            Assert.Equal(2, Files.ThumbnailCount);

            File.Delete(jpg);
            // The deleted file loses both its row and its thumbnail on the next General pass.
            database.Update(DatabaseOperation.General);

            Assert.Equal(new[] { broken, png }, Files.Rows());
            Assert.Equal(1, Files.ThumbnailCount);
        }

        [Fact]
        public void SizeRuleRechecksRowsAndUncheckedRowsStayOnlyIfFoundAgain()
        {
            var folder = Files.Fresh();
            var share = Files.Fresh();
            // Two roots joined with the path separator, so the share is indexed too.
            Environment.SetEnvironmentVariable("EVERYTHING_FOLDERS", folder + Path.PathSeparator + share);
            var small = Files.Image(folder, "small.png", 16);
            var large = Files.Image(folder, "large.png", 64);
            var shared = Files.Image(share, "shared.png", 64);
            var database = NewDatabase();
            database.Update(DatabaseOperation.General);

            Settings.Default.OnlySaveExceedingImages = true;
            // The minimum equals small.png's own length, so small.png does not exceed it.
            Settings.Default.MinimumImageSize = new FileInfo(small).Length;
            Files.Image(folder, "new.png", 64);
            // Rechecks existing rows: small.png is dropped while large and shared stay. new.png is
            // not added by this pass.
            database.Update(DatabaseOperation.MarkAndDeleteUnchecked);

            Assert.Equal(new[] { large, shared }.OrderBy(x => x), Files.Rows());

            Environment.SetEnvironmentVariable("EVERYTHING_FOLDERS", folder);
            database.Update(DatabaseOperation.MarkImagesInDbAsUnchecked);
            // Every row is marked unchecked, and General then finds only large.png and new.png
            // under the remaining root, so shared.png goes.
            database.Update(DatabaseOperation.General);

            Assert.Equal(new[] { large, Path.Combine(folder, "new.png") }, Files.Rows());
        }

        [Fact]
        public void CacheDeletesOldestThumbnailsWhenLowered()
        {
            var folder = Files.Fresh();
            var cache = new ThumbnailCache { MaxCachSizeInMb = 500 };
            // Forty random 256×256 PNGs give thumbnails totalling more than 1 MB.
            for (int i = 0; i < 40; i++)
            {
                cache.Add(Files.Image(folder, i + ".png", 256));
            }

            var thumbnails = new DirectoryInfo(Files.Thumbnails).GetFiles().OrderBy(x => x.Name).ToList();
            for (int i = 0; i < thumbnails.Count; i++)
            {
                // Backdates the files in name order, from 40 minutes to 1 minute ago, so name
                // order matches age order.
                thumbnails[i].LastWriteTimeUtc = DateTime.UtcNow.AddMinutes(i - thumbnails.Count);
            }

            Assert.True(thumbnails.Sum(x => x.Length) > 1024 * 1024);

            // Lowering the limit trims the cache immediately.
            cache.MaxCachSizeInMb = 1;

            var kept = new DirectoryInfo(Files.Thumbnails).GetFiles().Select(x => x.Name).ToList();
            Assert.True(kept.Sum(x => new FileInfo(Path.Combine(Files.Thumbnails, x)).Length) <= 1024 * 1024);
            // The survivors must be the newest files, which are the last names in sorted order.
            Assert.Equal(thumbnails.Skip(thumbnails.Count - kept.Count).Select(x => x.Name), kept.OrderBy(x => x));
        }
    }
}
