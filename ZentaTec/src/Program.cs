/*
 * Build-time program that produces the installer. Main takes the repository root and the version
 * from its own assembly, BuildMsi packages the release binaries into a 64-bit per-machine MSI, and
 * BuildBundle wraps that MSI with a .NET Framework prerequisite into a compressed bootstrapper
 * executable. The MSI must be built first because its output path feeds the bundle. The bundle's
 * install-folder and desktop-shortcut choices reach the MSI as DESTINATION and DESKTOPSHORTCUT,
 * which OnLoadMSI applies.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Globalization;
using WixSharp;
using WixSharp.Bootstrapper;
using WixSharp.UI;
using File = WixSharp.File;
using ZentaTec;

public class Program
{
    internal const string ProductName = "NorraTia";
    internal const string InstallerBaseName = "NorraTiaSetup";
    private const string NetVerion = "net472";
    private const string Manufacturer = "NorraTia.io";

    /// <summary>
    /// Fixed GUIDs keep the product and bundle identities stable from build to build, which upgrade
    /// detection relies on.
    /// </summary>
    private const string ProductId = "{7BFB54EE-3737-4768-B002-E66FE5123C23}";
    private const string BundleId = "{7BFB54EE-3737-4768-B002-E66FE5123B23}";

    public static void Main()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Goes three levels up from the assembly folder: for D\x\y\z\Setup.exe the root is D.
        var rootPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(assembly.Location), "..", "..", ".."));
        var version = assembly.GetName().Version;

        string msi = BuildMsi(version, rootPath);
        BuildBundle(version, rootPath, msi);
    }

    private static string BuildMsi(Version version, string rootPath)
    {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        // WIXSHARP_WIXDIR tells WixSharp where the WiX toolset binaries are, here the copy under
        // the repository's tools folder.
        System.Environment.SetEnvironmentVariable("WIXSHARP_WIXDIR", Path.Combine(rootPath, "tools", "WixSharp.wix.bin.3.11.2", "tools", "bin"));

        // Resolves to root\bin\release\net472\win7-x64. Every file below is taken from there by
        // name, so a build output that is not listed is not installed, and a listed file that is
        // missing stops the build.
        var binPath = Path.Combine(Path.Combine(rootPath, "bin", "release", NetVerion), "win7-x64");

        // INSTALLDIR receives the listed binaries, every .txt under root\licenses, the French
        // satellite assemblies in fr and Resources\world.xml; the main executable gets a fixed
        // file id. The Program Menu shortcut is always created, and the desktop one only when
        // DESKTOPSHORTCUT equals "yes". The service-removal action runs elevated, only on
        // uninstall and before RemoveFiles, so the service executable is still on disk when it is
        // run with --uninstall; Return.check lets a failure result stop the uninstall.
        var project = new ManagedProject(ProductName,
            new Dir("[INSTALLDIR]",
                new File(Path.Combine(binPath, "ChronicNetCore.dll")),
                new File(Path.Combine(binPath, "CommonServiceLocator.dll")),
                new File(Path.Combine(binPath, "Everything.exe")),
                new File(Path.Combine(binPath, "Everything64.dll")),
                new File(Path.Combine(binPath, "EverythingNet.dll")),
                new File(Path.Combine(binPath, "Everything.ini")),
                new File(Path.Combine(binPath, "GalaSoft.MvvmLight.dll")),
                new File(Path.Combine(binPath, "GalaSoft.MvvmLight.Extras.dll")),                
                new File(Path.Combine(binPath, "GalaSoft.MvvmLight.Platform.dll")),
                new File(Path.Combine(binPath, "Insight.UI.dll")),
                new File(Path.Combine(binPath, "libraw.dll")),
                new File(Path.Combine(binPath, "libraw.Net.dll")),
                new File(Path.Combine(binPath, "LiteDB.dll")),
                new File(Path.Combine(binPath, "LiveCharts.dll")),
                new File(Path.Combine(binPath, "LiveCharts.Wpf.dll")),
                new File(Path.Combine(binPath, "MetadataExtractor.dll")),
                new File(Path.Combine(binPath, "Microsoft.WindowsAPICodePack.dll")),
                new File(Path.Combine(binPath, "Newtonsoft.Json.dll")),
                new File(Path.Combine(binPath, "NLog.dll")),
                new File(Path.Combine(binPath, "nlog.config")),
                new File(new Id("NorraTia_exe"), Path.Combine(binPath, "NorraTia.exe")),
                new File(Path.Combine(binPath, "NorraTia.exe.config")),
                new File(Path.Combine(binPath, "NorraTiaCore.dll")),                
                new File(Path.Combine(binPath, "NorraTiaCore.dll.config")),                
                new File(Path.Combine(binPath, "NorraTiaService.exe")),
                new File(Path.Combine(binPath, "NorraTiaService.exe.config")),
                new File(Path.Combine(binPath, "SimpleInjector.dll")),
                new File(Path.Combine(binPath, "System.Reflection.TypeExtensions.dll")),
                new File(Path.Combine(binPath, "System.Windows.Interactivity.dll")),
                new File(Path.Combine(binPath, "Wibci.CountryReverseGeocode.dll")),
                new File(Path.Combine(binPath, "XmpCore.dll")),
                new File(Path.Combine(binPath, "ZetaIpc.dll")),
                new File(Path.Combine(binPath, "XamlAnimatedGif.dll")),
                new File(Path.Combine(binPath, "GongSolutions.WPF.DragDrop.dll")),
                new File(Path.Combine(binPath, "NetSparkle.dll")),
                new File(Path.Combine(binPath, "Markdown.Xaml.dll")),
                new File(Path.Combine(binPath, "Interop.SHDocVw.dll")),
                new File(Path.Combine(binPath, "PaddleSDK.dll")),                
                new File(Path.Combine(binPath, "StructureMap.dll")),
                new File(Path.Combine(binPath, "CredentialManagement.dll")),
                new File(Path.Combine(binPath, "Microsoft.AppCenter.Analytics.dll")),
                new File(Path.Combine(binPath, "Microsoft.AppCenter.Crashes.dll")),
                new File(Path.Combine(binPath, "Microsoft.AppCenter.dll")),
                new File(Path.Combine(binPath, "SQLite-net.dll")),
                new File(Path.Combine(binPath, "SQLitePCLRaw.batteries_green.dll")),
                new File(Path.Combine(binPath, "SQLitePCLRaw.batteries_v2.dll")),
                new File(Path.Combine(binPath, "SQLitePCLRaw.core.dll")),
                new File(Path.Combine(binPath, "SQLitePCLRaw.provider.e_sqlite3.dll")),
                new File(Path.Combine(binPath, "e_sqlite3.dll")),
                new File(Path.Combine(binPath, "Hardcodet.Wpf.TaskbarNotification.dll")),
                new File(Path.Combine(binPath, "Freshdesk.dll")),
                new Dir("licenses", new DirFiles(Path.Combine(rootPath, "licenses", "*.txt"))),
                new Dir("fr",
                    new File(Path.Combine(binPath, "fr", "NorraTia.resources.dll")),
                    new File(Path.Combine(binPath, "fr", "Insight.UI.resources.dll"))),
                new Dir("Resources", new File(Path.Combine(binPath, "Resources", "world.xml")))),
            new Dir(@"%ProgramMenu%",
                new ExeFileShortcut(ProductName, Path.Combine("[INSTALLDIR]", "NorraTia.exe"), string.Empty) { WorkingDirectory = "[INSTALLDIR]" }),
            new Dir(@"%Desktop%",
                new ExeFileShortcut(ProductName, Path.Combine("[INSTALLDIR]", "NorraTia.exe"), string.Empty) { Condition = new Condition("DESKTOPSHORTCUT=\"yes\"") , WorkingDirectory = "[INSTALLDIR]" }),
            // Add Custom Action to remove Service
            new ElevatedManagedAction(NorraTiaServiceCustomAction.UnInstallService, Return.check, When.Before, Step.RemoveFiles, Condition.BeingUninstalled)
        );
        project.GUID = new Guid(ProductId);
        project.MajorUpgradeStrategy = MajorUpgradeStrategy.Default;
        // Keeps WixSharp's generated WiX source files instead of deleting them after the build.
        project.PreserveTempFiles = true;
        project.ControlPanelInfo.ProductIcon = Path.Combine(rootPath, "logo", "logo.ico");
        project.ControlPanelInfo.Manufacturer = Manufacturer;
        project.ControlPanelInfo.InstallLocation = "[INSTALLDIR]";
        project.ValidateBackgroundImage = false;
        // Together these three settings make a 64-bit package, installed for all users, that needs
        // administrator rights.
        project.Platform = Platform.x64;
        project.InstallPrivileges = InstallPrivileges.elevated;
        project.InstallScope = InstallScope.perMachine;
        project.Version = version;
        project.OutFileName = InstallerBaseName + "_" + version.ToNoRevisionString();
        // The MSI has no dialogs of its own; the bundle supplies the UI and passes the choices in
        // as properties.
        project.ManagedUI = ManagedUI.Empty;
        project.Include(WixExtension.Util);
        project.Load += OnLoadMSI;

        return Compiler.BuildMsi(project);
    }

    private static void OnLoadMSI(SetupEventArgs e)
    {
        if (e.IsInstalling)
        {
            // The folder chosen in the bundle arrives as DESTINATION and becomes the install
            // directory; DESKTOPSHORTCUT arrives the same way and feeds the desktop shortcut's
            // condition.
            e.InstallDir = e.Session.Property("DESTINATION").ToString();
            e.Session["DESKTOPSHORTCUT"] = e.Session.Property("DESKTOPSHORTCUT").ToString();
        }
    }

    private static void BuildBundle(Version version, string rootPath, string project)
    {
        string msiId = (InstallerBaseName + "_" + version.ToString()).Replace(".", "_");

        // NetFx472Web comes first in the chain, so the .NET Framework prerequisite is handled
        // before the MSI. The MSI's own UI is hidden, and the bundle variables Destination and
        // DesktopShortcut are passed in as DESTINATION and DESKTOPSHORTCUT.
        var bundle = new Bundle(ProductName,
            new PackageGroupRef("NetFx472Web"),
            new MsiPackage(project) 
            { 
                Name = ProductName, 
                Id = msiId, 
                DisplayInternalUI = false,
                MsiProperties = "DESTINATION=[Destination];DESKTOPSHORTCUT=[DesktopShortcut]",
            });

        bundle.Include(WixExtension.Util);
        bundle.IncludeWixExtension(@"WixDependencyExtension.dll", "dep", @"http://schemas.microsoft.com/wix/DependencyExtension");

        bundle.AboutUrl = "https://norratia.example/";
        bundle.IconFile = Path.Combine(rootPath, "logo", "logo.ico");
        bundle.Version = version;
        bundle.Manufacturer = Manufacturer;
        // Embeds the MSI and the other payloads inside the bundle executable rather than leaving
        // them as separate files.
        bundle.Compressed = true;
        bundle.UpgradeCode = new Guid(BundleId);

        // "%this%" makes this assembly the managed bootstrapper application, loaded with
        // BootstrapperCore.config, so the bootstrapper code compiled into this program runs inside
        // the bundle.
        bundle.Application = new ManagedBootstrapperApplication("%this%", "BootstrapperCore.config");
        bundle.PreserveTempFiles = true;
        bundle.SuppressWixMbaPrereqVars = true; //must be set when using a managed DLL

        // The bundle is written next to the MSI with the same base name, e.g.
        // NorraTiaSetup_1.2.3.exe.
        bundle.Build(Path.ChangeExtension(project, "exe"));
    }
}
