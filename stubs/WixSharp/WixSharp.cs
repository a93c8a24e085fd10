// Stand-in for WixSharp, which no registry here serves: only the members that the installer's
// Program.cs and NorraTiaServiceCustomAction.cs use. Like WixSharp it turns the project and the
// bundle that Program builds into their WiX sources (.wxs). Compiling those (candle, light, Burn)
// needs the WiX toolset on a Windows host, which is not rebuilt here: no .msi or .exe is written.
using System;
using System.Collections.Generic;
using Microsoft.Deployment.WindowsInstaller;

namespace WixSharp
{
    public class WixEntity
    {
    }

    public class Id
    {
        public Id(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class Dir : WixEntity
    {
        public Dir(string name, params WixEntity[] items)
        {
            Name = name;
            Items = items;
        }

        public string Name { get; }

        public WixEntity[] Items { get; }
    }

    public class File : WixEntity
    {
        public File(string source)
            : this(null, source)
        {
        }

        public File(Id id, string source)
        {
            Id = id?.Value;
            Source = source;
        }

        public string Id { get; }

        public string Source { get; }
    }

    /// <summary>
    /// Every file matching the pattern (folder and mask) when the sources are written.
    /// </summary>
    public class DirFiles : WixEntity
    {
        public DirFiles(string pattern)
        {
            Pattern = pattern;
        }

        public string Pattern { get; }
    }

    public class ExeFileShortcut : WixEntity
    {
        public ExeFileShortcut(string name, string target, string arguments)
        {
            Name = name;
            Target = target;
            Arguments = arguments;
        }

        public string Name { get; }

        public string Target { get; }

        public string Arguments { get; }

        public string WorkingDirectory { get; set; }

        public Condition Condition { get; set; }
    }

    public class Condition
    {
        public static readonly Condition BeingUninstalled = new Condition("REMOVE=\"ALL\"");

        public Condition(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public enum Return { check, ignore, asyncWait, asyncNoWait }

    public enum When { Before, After }

    public class Step
    {
        public static readonly Step RemoveFiles = new Step("RemoveFiles");

        public Step(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public delegate ActionResult CustomActionMethod(Session session);

    /// <summary>
    /// A deferred managed custom action that runs without impersonation. It reads INSTALLDIR
    /// through CustomActionData.
    /// </summary>
    public class ElevatedManagedAction : WixEntity
    {
        public ElevatedManagedAction(CustomActionMethod action, Return returnType, When when, Step step, Condition condition)
        {
            Action = action;
            Return = returnType;
            When = when;
            Step = step;
            Condition = condition;
        }

        public CustomActionMethod Action { get; }

        public Return Return { get; }

        public When When { get; }

        public Step Step { get; }

        public Condition Condition { get; }
    }

    public enum Platform { x86, x64 }

    public enum InstallPrivileges { elevated, limited }

    public enum InstallScope { perMachine, perUser }

    public class MajorUpgradeStrategy
    {
        /// <summary>
        /// Newer versions replace the installed one; an older one is refused with this message.
        /// </summary>
        public static MajorUpgradeStrategy Default => new MajorUpgradeStrategy { DowngradeErrorMessage = "A later version of [ProductName] is already installed." };

        public string DowngradeErrorMessage { get; set; }
    }

    public class ProductInfo
    {
        public string ProductIcon { get; set; }

        public string Manufacturer { get; set; }

        public string InstallLocation { get; set; }
    }

    public class WixExtension
    {
        public static readonly WixExtension Util = new WixExtension("WixUtilExtension.dll", "util", "http://schemas.microsoft.com/wix/UtilExtension");

        public WixExtension(string assembly, string prefix, string xmlNamespace)
        {
            Assembly = assembly;
            Prefix = prefix;
            XmlNamespace = xmlNamespace;
        }

        public string Assembly { get; }

        public string Prefix { get; }

        public string XmlNamespace { get; }
    }

    public class WixProject
    {
        public string Name { get; set; }

        public Version Version { get; set; }

        /// <summary>
        /// The WiX sources are the only output here, so they are kept either way.
        /// </summary>
        public bool PreserveTempFiles { get; set; }

        public List<WixExtension> Extensions { get; } = new List<WixExtension>();

        public void Include(WixExtension extension)
        {
            Extensions.Add(extension);
        }

        public void IncludeWixExtension(string assembly, string prefix, string xmlNamespace)
        {
            Include(new WixExtension(assembly, prefix, xmlNamespace));
        }
    }

    public delegate void SetupEventHandler(SetupEventArgs e);

    public class ManagedProject : WixProject
    {
        public ManagedProject(string name, params WixEntity[] items)
        {
            Name = name;
            Items = items;
        }

        public WixEntity[] Items { get; }

        /// <summary>
        /// The upgrade code: it stays the same across releases.
        /// </summary>
        public Guid? GUID { get; set; }

        public MajorUpgradeStrategy MajorUpgradeStrategy { get; set; }

        public ProductInfo ControlPanelInfo { get; } = new ProductInfo();

        public bool ValidateBackgroundImage { get; set; }

        public Platform Platform { get; set; }

        public InstallPrivileges InstallPrivileges { get; set; }

        public InstallScope InstallScope { get; set; }

        public string OutFileName { get; set; }

        public UI.ManagedUI ManagedUI { get; set; }

        /// <summary>
        /// Raised by the MSI when it starts, before the install folder is costed.
        /// </summary>
        public event SetupEventHandler Load;

        internal Delegate[] LoadHandlers => Load?.GetInvocationList() ?? new Delegate[0];
    }

    public class SetupEventArgs
    {
        public SetupEventArgs(Session session)
        {
            Session = session;
        }

        public Session Session { get; }

        /// <summary>
        /// True while the product is being installed: not yet installed and not being removed.
        /// </summary>
        public bool IsInstalling => string.IsNullOrEmpty(Session.Property("Installed")) && Session.Property("REMOVE") != "ALL";

        public string InstallDir
        {
            get { return Session.Property("INSTALLDIR"); }
            set { Session["INSTALLDIR"] = value; }
        }
    }

    public static class Extensions
    {
        public static string Property(this Session session, string name)
        {
            return session[name];
        }

        /// <summary>
        /// Runs the action; an exception is written to the MSI log and fails the action.
        /// </summary>
        public static ActionResult HandleErrors(this Session session, Action action)
        {
            try
            {
                action();
                return ActionResult.Success;
            }
            catch (Exception e)
            {
                session.Log(e.ToString());
                return ActionResult.Failure;
            }
        }

        public static string ToNoRevisionString(this Version version)
        {
            return version.ToString(3);
        }
    }
}

namespace WixSharp.UI
{
    public class ManagedUI
    {
        /// <summary>
        /// No dialogs: the MSI shows no window of its own.
        /// </summary>
        public static ManagedUI Empty => new ManagedUI();
    }
}

namespace WixSharp.Bootstrapper
{
    public class ChainItem
    {
    }

    public class PackageGroupRef : ChainItem
    {
        public PackageGroupRef(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class MsiPackage : ChainItem
    {
        public MsiPackage(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public string Name { get; set; }

        public string Id { get; set; }

        public bool DisplayInternalUI { get; set; }

        /// <summary>
        /// NAME=value pairs separated by ';', handed to the MSI as its properties.
        /// </summary>
        public string MsiProperties { get; set; }
    }

    /// <summary>
    /// The managed bootstrapper: its assembly ("%this%" for the running one) and its config.
    /// </summary>
    public class ManagedBootstrapperApplication
    {
        public ManagedBootstrapperApplication(string appAssembly, string config)
        {
            AppAssembly = appAssembly;
            Config = config;
        }

        public string AppAssembly { get; }

        public string Config { get; }
    }

    public class Bundle : WixProject
    {
        public Bundle(string name, params ChainItem[] chain)
        {
            Name = name;
            Chain = chain;
        }

        public ChainItem[] Chain { get; }

        public string AboutUrl { get; set; }

        public string IconFile { get; set; }

        public string Manufacturer { get; set; }

        public bool Compressed { get; set; }

        public Guid UpgradeCode { get; set; }

        public ManagedBootstrapperApplication Application { get; set; }

        public bool SuppressWixMbaPrereqVars { get; set; }

        /// <summary>
        /// Writes the bundle's WiX source beside output (output + ".wxs") and returns output.
        /// </summary>
        public string Build(string output)
        {
            Compiler.WriteBundle(this, output + ".wxs");
            return output;
        }
    }
}
