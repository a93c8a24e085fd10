/*
 * Runs the real service once for the whole class through the Running fixture. The fixture prepares
 * a fresh database and an image folder, then calls OnStart. The tests send settings and licence
 * messages as single JSON lines over TCP and poll the database until the expected effect shows.
 * ByName sorts tests by method name so Step1 to Step4 run in sequence, each building on the state
 * the previous one left. Step4 stops the service, and Dispose stops it only if no test already
 * did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using PhotoInsightCore;
using PhotoInsightCore.ioc;
using PhotoInsightCore.Servers;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Op = PhotoInsightCore.Servers.DatabaseSettings.Operation;

namespace Tests
{
    /// <summary>
    /// The service started once, as the service control manager would, and its reactions in turn.
    /// </summary>
    [TestCaseOrderer("Tests.ServiceTests+ByName", "Tests")]
    public class ServiceTests : IClassFixture<ServiceTests.Running>
    {
        private readonly Running running;

        public ServiceTests(Running running)
        {
            this.running = running;
        }

        public class ByName : ITestCaseOrderer
        {
            /// <summary>
            /// Sorting by plain name keeps Step1 to Step4 in order; a tenth step would sort before
            /// Step2.
            /// </summary>
            public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase => testCases.OrderBy(x => x.TestMethod.Method.Name);
        }

        public class Running : PhotoInsightService.PhotoInsightService, IDisposable
        {
            /// <summary>
            /// The field initializer runs before the constructor body. Fresh therefore resets state
            /// and sets EVERYTHING_FOLDERS before the images are written and OnStart runs.
            /// </summary>
            public readonly string Folder = Files.Fresh();
            public bool Stopped;

            public Running()
            {
                Files.Image(Folder, "small.jpg", 16);
                Files.Image(Folder, "large.jpg", 128);
                Files.Image(Folder, "photo.bmp");
                Files.Image(Path.Combine(Folder, "private"), "p.png");
                OnStart(new string[0]);
            }

            /// <summary>
            /// If the base class has no such field, GetField returns null and this throws.
            /// </summary>
            public Scheduler Scheduler => (Scheduler)typeof(PhotoInsightService.PhotoInsightService).GetField("scheduler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);

            public string In(params string[] parts) => Path.Combine(new[] { Folder }.Concat(parts).ToArray());

            public void Stop()
            {
                // Flagged before OnStop so Dispose does not stop the service a second time.
                Stopped = true;
                OnStop();
            }

            void IDisposable.Dispose()
            {
                if (!Stopped)
                {
                    Stop();
                }
            }
        }

        private static void Send(int port, object message)
        {
            // Each message gets its own connection. Disposing the writer flushes the line before
            // the client closes.
            using (var client = new TcpClient("127.0.0.1", port))
            using (var writer = new StreamWriter(client.GetStream()))
            {
                writer.WriteLine(JsonConvert.SerializeObject(message));
            }
        }

        private static void Send(DatabaseSettings settings) => Send(IocMapping.SettingsPort, settings);

        [Fact]
        public void Step1StartIndexesTheQualifyingImages()
        {
            // photo.bmp is absent under default file types. Polling gives up after about 20
            // seconds.
            Files.Eventually(() => Files.Rows().SequenceEqual(new[] { running.In("large.jpg"), running.In("private", "p.png"), running.In("small.jpg") }));
            Assert.True(running.Scheduler.IsStarted);
        }

        [Fact]
        public void Step2SettingsChangesReachTheDatabase()
        {
            Send(new DatabaseSettings { Op = Op.SetOnlySaveExceedingImages, OnlySaveExceedingImages = true });
            Send(new DatabaseSettings { Op = Op.SetMinimumImageSize, MinimumImageSize = new FileInfo(running.In("small.jpg")).Length });
            // small.jpg goes only once both size settings have arrived.
            Files.Eventually(() => !Files.Rows().Contains(running.In("small.jpg")));

            Send(new DatabaseSettings { Op = Op.AddFileType, Value = "bmp" });
            Files.Eventually(() => Files.Rows().Contains(running.In("photo.bmp")));

            Send(new DatabaseSettings { Op = Op.SetExcludeDirectory, Value = running.In("private"), Exclude = true });
            // Excluding the folder removes p.png, and small.jpg stays out.
            Files.Eventually(() => Files.Rows().SequenceEqual(new[] { running.In("large.jpg"), running.In("photo.bmp") }));

            Send(new DatabaseSettings { Op = Op.Stop });
            Files.Eventually(() => !running.Scheduler.IsStarted);
            Send(new DatabaseSettings { Op = Op.AddFileType, Value = "gif" });
            // A file-type change after Stop starts the scheduler again.
            Files.Eventually(() => running.Scheduler.IsStarted);

            Send(new DatabaseSettings { Op = Op.SetMaximumCacheSize, MaximumCacheSizeInMb = 0 });
            // A 0 MB limit empties the thumbnail cache.
            Files.Eventually(() => Files.ThumbnailCount == 0);
        }

        [Fact]
        public void Step3LicenceAndSharesReachTheDatabase()
        {
            Send(new DatabaseSettings { Op = Op.SetMaximumCacheSize, MaximumCacheSizeInMb = 500 });
            Send(IocMapping.LicensePort, new LicenseMessage { Op = LicenseMessage.Operation.Activated });
            // Unchanged images get their thumbnails back only through the full update, in the
            // General pass that a change starts.
            Thread.Sleep(1000);
            Send(new DatabaseSettings { Op = Op.AddFileType, Value = "jpg" });
            // The thumbnails returned are those of large.jpg and photo.bmp, the two remaining
            // rows.
            Files.Eventually(() => Files.ThumbnailCount == 2);

            var share = Files.Image(Path.Combine(Path.GetTempPath(), "norratia_share_" + Guid.NewGuid().ToString("N")), "shared.jpg", 128);
            Send(new DatabaseSettings { Op = Op.AddNetworkShare, Value = Path.GetDirectoryName(share) });
            Files.Eventually(() => Files.Rows().Contains(share));

            Send(new DatabaseSettings { Op = Op.RemoveNetworkShare, Value = Path.GetDirectoryName(share) });
            Thread.Sleep(1000);
            Send(new DatabaseSettings { Op = Op.AddFileType, Value = "jpg" });
            // The share's row is dropped only by the General pass that the file-type change
            // starts.
            Files.Eventually(() => !Files.Rows().Contains(share));
        }

        [Fact]
        public void Step4StopStopsTheSettingsServerAndTheScheduler()
        {
            running.Stop();

            Assert.False(running.Scheduler.IsStarted);
            // Once stopped, the settings port refuses connections, so TcpClient's constructor
            // throws.
            Assert.Throws<SocketException>(() => Send(new DatabaseSettings { Op = Op.Start }));
        }
    }
}
