// Part of the WixSharp stand-in (see WixSharp.cs): writes the WiX sources of a project and of a
// bundle. Nothing here runs candle or light.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WixSharp.Bootstrapper;

namespace WixSharp
{
    public static class Compiler
    {
        private static readonly XNamespace Wix = "http://schemas.microsoft.com/wix/2006/wi";

        /// <summary>
        /// Writes &lt;OutFileName&gt;.wxs into the current folder and returns the path of the .msi
        /// that light would build beside it.
        /// </summary>
        public static string BuildMsi(ManagedProject project)
        {
            var ids = new HashSet<string>();
            var components = new List<string>();
            // WixSharp packs the custom-action assembly into a .CA.dll itself. Here the path is
            // only derived from the entry assembly's location, and nothing in this stub creates
            // that file.
            var caAssembly = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".CA.dll");

            var product = new XElement(Wix + "Product",
                new XAttribute("Id", "*"),
                new XAttribute("Name", project.Name),
                new XAttribute("Language", "1033"),
                new XAttribute("Version", project.Version),
                new XAttribute("Manufacturer", project.ControlPanelInfo.Manufacturer ?? string.Empty),
                new XAttribute("UpgradeCode", (project.GUID ?? Guid.NewGuid()).ToString("B").ToUpper()),
                new XElement(Wix + "Package",
                    new XAttribute("InstallerVersion", "200"),
                    new XAttribute("Compressed", "yes"),
                    new XAttribute("Platform", project.Platform),
                    new XAttribute("InstallScope", project.InstallScope),
                    new XAttribute("InstallPrivileges", project.InstallPrivileges)),
                new XElement(Wix + "MediaTemplate", new XAttribute("EmbedCab", "yes")));

            if (project.MajorUpgradeStrategy != null)
            {
                product.Add(new XElement(Wix + "MajorUpgrade", new XAttribute("DowngradeErrorMessage", project.MajorUpgradeStrategy.DowngradeErrorMessage)));
            }

            if (project.ControlPanelInfo.ProductIcon != null)
            {
                product.Add(new XElement(Wix + "Icon", new XAttribute("Id", "ProductIcon.ico"), new XAttribute("SourceFile", project.ControlPanelInfo.ProductIcon)),
                    new XElement(Wix + "Property", new XAttribute("Id", "ARPPRODUCTICON"), new XAttribute("Value", "ProductIcon.ico")));
            }

            if (project.ControlPanelInfo.InstallLocation != null)
            {
                product.Add(new XElement(Wix + "SetProperty", new XAttribute("Id", "ARPINSTALLLOCATION"), new XAttribute("Value", project.ControlPanelInfo.InstallLocation), new XAttribute("After", "CostFinalize")));
            }

            var programFiles = new XElement(Wix + "Directory", new XAttribute("Id", project.Platform == Platform.x64 ? "ProgramFiles64Folder" : "ProgramFilesFolder"));
            var targetDir = new XElement(Wix + "Directory", new XAttribute("Id", "TARGETDIR"), new XAttribute("Name", "SourceDir"), programFiles);
            var sequence = new XElement(Wix + "InstallExecuteSequence");
            product.Add(targetDir, sequence);

            foreach (var item in project.Items)
            {
                if (item is Dir dir)
                {
                    var parent = dir.Name.StartsWith("[") ? programFiles : targetDir;
                    parent.Add(WriteDir(project, dir, null, ids, components));
                }
                else if (item is ElevatedManagedAction action)
                {
                    var name = action.Action.Method.Name;
                    var condition = action.Condition?.Value ?? string.Empty;
                    product.Add(CustomAction("Set_" + name, null, null, new XAttribute("Property", name), new XAttribute("Value", "INSTALLDIR=[INSTALLDIR]")),
                        CustomAction(name, name, action.Return, new XAttribute("Execute", "deferred"), new XAttribute("Impersonate", "no")));
                    sequence.Add(new XElement(Wix + "Custom", new XAttribute("Action", "Set_" + name), new XAttribute("Before", name), condition),
                        new XElement(Wix + "Custom", new XAttribute("Action", name), new XAttribute(action.When.ToString(), action.Step.Name), condition));
                }
            }

            var loadHandlers = project.LoadHandlers;
            if (loadHandlers.Any())
            {
                // The Load handlers run in an immediate action before AppSearch, named by type and method.
                product.Add(new XElement(Wix + "Property", new XAttribute("Id", "WixSharp_Load_Handlers"), new XAttribute("Value", string.Join(";", loadHandlers.Select(x => x.Method.DeclaringType.FullName + "|" + x.Method.Name)))),
                    CustomAction("WixSharp_Load_Action", "WixSharp_Load_Action", Return.check, new XAttribute("Execute", "immediate")));
                sequence.Add(new XElement(Wix + "Custom", new XAttribute("Action", "WixSharp_Load_Action"), new XAttribute("Before", "AppSearch")));
            }

            if (product.Elements(Wix + "CustomAction").Any(x => x.Attribute("BinaryKey") != null))
            {
                product.Add(new XElement(Wix + "Binary", new XAttribute("Id", "ManagedActions"), new XAttribute("SourceFile", caAssembly)));
            }

            product.Add(new XElement(Wix + "Feature", new XAttribute("Id", "Complete"), new XAttribute("Title", project.Name), new XAttribute("Level", "1"),
                components.Select(x => new XElement(Wix + "ComponentRef", new XAttribute("Id", x)))));

            var wxs = Path.Combine(Environment.CurrentDirectory, project.OutFileName + ".wxs");
            Save(project, product, wxs);
            return Path.ChangeExtension(wxs, ".msi");
        }

        internal static void WriteBundle(Bundle bundle, string wxs)
        {
            var application = bundle.Application;
            var appAssembly = application.AppAssembly == "%this%" ? Assembly.GetEntryAssembly().Location : Path.GetFullPath(application.AppAssembly);
            var chain = new XElement(Wix + "Chain");

            foreach (var item in bundle.Chain)
            {
                if (item is PackageGroupRef group)
                {
                    chain.Add(new XElement(Wix + "PackageGroupRef", new XAttribute("Id", group.Id)));
                }
                else if (item is MsiPackage msi)
                {
                    chain.Add(new XElement(Wix + "MsiPackage",
                        new XAttribute("Id", msi.Id),
                        new XAttribute("Name", msi.Name),
                        new XAttribute("SourceFile", msi.Source),
                        new XAttribute("DisplayInternalUI", msi.DisplayInternalUI ? "yes" : "no"),
                        (msi.MsiProperties ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(x => x.Split(new[] { '=' }, 2))
                            .Select(x => new XElement(Wix + "MsiProperty", new XAttribute("Name", x[0].Trim()), new XAttribute("Value", x[1].Trim())))));
                }
            }

            var element = new XElement(Wix + "Bundle",
                new XAttribute("Name", bundle.Name),
                new XAttribute("Version", bundle.Version),
                new XAttribute("Manufacturer", bundle.Manufacturer ?? string.Empty),
                new XAttribute("UpgradeCode", bundle.UpgradeCode.ToString("B").ToUpper()),
                new XAttribute("AboutUrl", bundle.AboutUrl ?? string.Empty),
                new XAttribute("IconSourceFile", bundle.IconFile ?? string.Empty),
                new XAttribute("Compressed", bundle.Compressed ? "yes" : "no"),
                new XElement(Wix + "BootstrapperApplicationRef", new XAttribute("Id", "ManagedBootstrapperApplicationHost"),
                    new XElement(Wix + "Payload", new XAttribute("SourceFile", appAssembly)),
                    // A relative config is taken from beside the bootstrapper's assembly.
                    new XElement(Wix + "Payload", new XAttribute("SourceFile", Path.Combine(Path.GetDirectoryName(appAssembly), application.Config)))));

            if (!bundle.SuppressWixMbaPrereqVars)
            {
                element.Add(new XElement(Wix + "WixVariable", new XAttribute("Id", "WixMbaPrereqPackageId"), new XAttribute("Value", "Netfx4Full")),
                    new XElement(Wix + "WixVariable", new XAttribute("Id", "WixMbaPrereqLicenseUrl"), new XAttribute("Value", "NetfxLicense.rtf")));
            }

            element.Add(chain);
            Save(bundle, element, wxs);
        }

        private static XElement WriteDir(ManagedProject project, Dir dir, string parentId, HashSet<string> ids, List<string> components)
        {
            var special = Regex.Match(dir.Name, @"^(\[(?<id>\w+)\]|%(?<folder>\w+)%)$");
            var id = special.Groups["id"].Success ? special.Groups["id"].Value :
                     special.Groups["folder"].Success ? special.Groups["folder"].Value + "Folder" :
                     UniqueId(parentId + "." + dir.Name, ids);
            var element = new XElement(Wix + "Directory", new XAttribute("Id", id));
            if (!special.Groups["folder"].Success)
            {
                element.Add(new XAttribute("Name", special.Success ? project.Name : dir.Name));
            }

            foreach (var item in dir.Items)
            {
                if (item is Dir child)
                {
                    element.Add(WriteDir(project, child, id, ids, components));
                }
                else if (item is File file)
                {
                    element.Add(WriteFile(file.Id, file.Source, ids, components));
                }
                else if (item is DirFiles files)
                {
                    var folder = Path.GetDirectoryName(files.Pattern);
                    var matches = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(files.Pattern)) : new string[0];
                    foreach (var match in matches.OrderBy(x => x))
                    {
                        element.Add(WriteFile(null, match, ids, components));
                    }
                }
                else if (item is ExeFileShortcut shortcut)
                {
                    var componentId = UniqueId(id + "." + shortcut.Name, ids);
                    components.Add(componentId);
                    var workingDirectory = shortcut.WorkingDirectory?.Trim('[', ']');
                    element.Add(new XElement(Wix + "Component", new XAttribute("Id", componentId), new XAttribute("Guid", "*"),
                        new XElement(Wix + "Shortcut", new XAttribute("Id", componentId), new XAttribute("Name", shortcut.Name),
                            new XAttribute("Target", shortcut.Target), new XAttribute("Arguments", shortcut.Arguments ?? string.Empty),
                            workingDirectory == null ? null : new XAttribute("WorkingDirectory", workingDirectory)),
                        // A shortcut's component needs a registry key path for per-user folders.
                        new XElement(Wix + "RegistryValue", new XAttribute("Root", "HKCU"), new XAttribute("Key", @"Software\[Manufacturer]\[ProductName]"),
                            new XAttribute("Name", componentId), new XAttribute("Type", "integer"), new XAttribute("Value", "1"), new XAttribute("KeyPath", "yes")),
                        shortcut.Condition == null ? null : new XElement(Wix + "Condition", shortcut.Condition.Value)));
                }
            }

            return element;
        }

        private static XElement WriteFile(string fileId, string source, HashSet<string> ids, List<string> components)
        {
            var id = fileId ?? UniqueId(Path.GetFileName(source), ids);
            components.Add("Component." + id);
            return new XElement(Wix + "Component", new XAttribute("Id", "Component." + id), new XAttribute("Guid", "*"),
                new XElement(Wix + "File", new XAttribute("Id", id), new XAttribute("Source", source), new XAttribute("KeyPath", "yes")));
        }

        private static XElement CustomAction(string id, string entry, Return? returnType, params XAttribute[] attributes)
        {
            return new XElement(Wix + "CustomAction", new XAttribute("Id", id),
                entry == null ? null : new XAttribute("BinaryKey", "ManagedActions"),
                entry == null ? null : new XAttribute("DllEntry", entry),
                returnType == null ? null : new XAttribute("Return", returnType),
                attributes);
        }

        /// <summary>
        /// A WiX identifier: letters, digits, '_' and '.', starting with a letter or '_', unique in
        /// the source.
        /// </summary>
        private static string UniqueId(string name, HashSet<string> ids)
        {
            var id = Regex.Replace(name.TrimStart('.'), @"[^\w.]", "_");
            if (char.IsDigit(id[0]))
            {
                id = "_" + id;
            }

            var unique = id;
            for (int i = 1; !ids.Add(unique); i++)
            {
                unique = id + "_" + i;
            }

            return unique;
        }

        private static void Save(WixProject project, XElement content, string wxs)
        {
            var root = new XElement(Wix + "Wix", project.Extensions.Select(x => new XAttribute(XNamespace.Xmlns + x.Prefix, x.XmlNamespace)), content);
            root.Save(wxs);
            Console.WriteLine("WiX source written: " + wxs);
        }
    }
}
