/*
 * Contains two unrelated checks. The first lays out a fake product tree in a temporary root,
 * copies the installer builder beside it, runs the builder under mono and inspects the WiX sources
 * it writes. It checks the version and upgrade code, the file list, the conditional desktop
 * shortcut, the uninstall custom action, and the bundle's MSI package with its properties. The
 * second check shows that Messenger dispatches by exact message type and that Unregister removes a
 * single registration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZentaTec;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Every element lookup must carry this WiX v3 namespace, or it matches nothing.
        /// </summary>
        private static readonly XNamespace Wix = "http://schemas.microsoft.com/wix/2006/wi";

        [Fact]
        public void BuilderWritesTheProductAndBundleSources()
        {
            // A unique root keeps runs from colliding.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zentatec_" + Guid.NewGuid().ToString("N"))).FullName;
            var binPath = Path.Combine(root, "bin", "release", "net472", "win7-x64");
            Directory.CreateDirectory(Path.Combine(binPath, "fr"));
            foreach (var name in new[] { "NorraTiaService.exe", "NorraTiaCore.dll", Path.Combine("fr", "NorraTia.resources.dll") })
            {
                // Each file holds its own name; only its presence matters.
                File.WriteAllText(Path.Combine(binPath, name), name);
            }

            Directory.CreateDirectory(Path.Combine(root, "licenses"));
            File.WriteAllText(Path.Combine(root, "licenses", "LiteDB.txt"), "MIT");
            File.WriteAllText(Path.Combine(root, "licenses", "NLog.txt"), "BSD");
            // A non-.txt file, which the assertion on the licenses directory expects to be left
            // out.
            File.WriteAllText(Path.Combine(root, "licenses", "readme.md"), "not a licence");
            Directory.CreateDirectory(Path.Combine(root, "logo"));
            File.WriteAllText(Path.Combine(root, "logo", "logo.ico"), string.Empty);

            // The builder takes the folder three levels above its own as the root.
            var output = Directory.CreateDirectory(Path.Combine(root, "bin", "Release", "net48")).FullName;
            // Output sits at root/bin/Release/net48, so the folder three levels up is the fake
            // root.
            foreach (var name in new[] { "ZentaTec.exe", "WixSharp.dll", "BootstrapperCore.dll", "Microsoft.Deployment.WindowsInstaller.dll", "BootstrapperCore.config" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(output, name));
            }

            // Runs the builder under mono, allows it 60 seconds, and requires exit code 0.
            var builder = Process.Start(new ProcessStartInfo("mono", "ZentaTec.exe") { WorkingDirectory = output, UseShellExecute = false });
            Assert.True(builder.WaitForExit(60000));
            Assert.Equal(0, builder.ExitCode);

            // The output file names carry version 1.0.0 while the product version reads 1.0.0.0.
            var product = XDocument.Load(Path.Combine(output, "NorraTiaSetup_1.0.0.wxs")).Root.Element(Wix + "Product");
            Assert.Equal("1.0.0.0", product.Attribute("Version").Value);
            Assert.Equal("{7BFB54EE-3737-4768-B002-E66FE5123C23}", product.Attribute("UpgradeCode").Value);

            var files = product.Descendants(Wix + "File").Select(x => x.Attribute("Source").Value).ToList();
            // The 54 files that Program lists, and the two licence texts.
            Assert.Equal(54 + 2, files.Count);
            Assert.Contains(Path.Combine(binPath, "NorraTiaService.exe"), files);
            // Listed as a source even though the test never creates that file.
            Assert.Contains(Path.Combine(binPath, "Resources", "world.xml"), files);
            var licenses = product.Descendants(Wix + "Directory").Single(x => (string)x.Attribute("Name") == "licenses");
            // Only the two .txt files appear, in this order.
            Assert.Equal(new[] { Path.Combine(root, "licenses", "LiteDB.txt"), Path.Combine(root, "licenses", "NLog.txt") },
                licenses.Descendants(Wix + "File").Select(x => x.Attribute("Source").Value));

            var desktop = product.Descendants(Wix + "Directory").Single(x => (string)x.Attribute("Id") == "DesktopFolder");
            // The desktop shortcut is installed only when DESKTOPSHORTCUT is "yes", the value the
            // bootstrapper sets.
            Assert.Equal("DESKTOPSHORTCUT=\"yes\"", desktop.Descendants(Wix + "Condition").Single().Value);
            Assert.Equal("INSTALLDIR", desktop.Descendants(Wix + "Shortcut").Single().Attribute("WorkingDirectory").Value);
            var programMenu = product.Descendants(Wix + "Directory").Single(x => (string)x.Attribute("Id") == "ProgramMenuFolder");
            Assert.NotNull(programMenu.Descendants(Wix + "Shortcut").Single());
            // The program menu shortcut has no condition.
            Assert.Empty(programMenu.Descendants(Wix + "Condition"));

            var action = product.Elements(Wix + "CustomAction").Single(x => (string)x.Attribute("Id") == "UnInstallService");
            Assert.Equal("deferred", action.Attribute("Execute").Value);
            Assert.Equal("no", action.Attribute("Impersonate").Value);
            var step = product.Descendants(Wix + "Custom").Single(x => (string)x.Attribute("Action") == "UnInstallService");
            Assert.Equal("RemoveFiles", step.Attribute("Before").Value);
            // A deferred, non-impersonated action runs before RemoveFiles, and only on full
            // removal.
            Assert.Equal("REMOVE=\"ALL\"", step.Value);

            var package = XDocument.Load(Path.Combine(output, "NorraTiaSetup_1.0.0.exe.wxs")).Descendants(Wix + "MsiPackage").Single();
            // The same id the bootstrapper tests report from detection.
            Assert.Equal("NorraTiaSetup_1_0_0_0", package.Attribute("Id").Value);
            // The bundle brings the .NET Framework that the product is built for.
            Assert.Equal("NetFx472Web", package.Parent.Element(Wix + "PackageGroupRef").Attribute("Id").Value);
            Assert.Equal(Path.Combine(output, "NorraTiaSetup_1.0.0.msi"), package.Attribute("SourceFile").Value);
            // Binds the MSI properties to the Burn variables Destination and DesktopShortcut.
            Assert.Equal(new[] { "DESTINATION=[Destination]", "DESKTOPSHORTCUT=[DesktopShortcut]" },
                package.Elements(Wix + "MsiProperty").Select(x => x.Attribute("Name").Value + "=" + x.Attribute("Value").Value));
        }

        private class Ping : IMessage
        {
        }

        /// <summary>
        /// A subtype that tests exact-type routing: Ping handlers must not receive it.
        /// </summary>
        private class LoudPing : Ping
        {
        }

        [Fact]
        public void MessengerRoutesByExactTypeAndUnregistersOneRegistration()
        {
            var messenger = new Messenger();
            int pings = 0, loudPings = 0;
            Action<Ping> onPing = x => pings++;
            messenger.Register(onPing);
            // Registering the same delegate twice means two deliveries per Ping.
            messenger.Register(onPing);
            messenger.Register<LoudPing>(x => loudPings++);

            messenger.Send(new Ping());
            messenger.Send(new LoudPing());
            // Ping raises pings to 2 and LoudPing raises only loudPings to 1.
            Assert.Equal((2, 1), (pings, loudPings));

            // Removes one of the two registrations, so the next Ping adds one, giving 3.
            messenger.Unregister(onPing);
            messenger.Send(new Ping());
            Assert.Equal(3, pings);
        }
    }
}
