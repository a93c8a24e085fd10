/*
 * Supplies the English values of the ILocalization strings: the language name, the title, button
 * and option labels, the uninstall confirmation question, and the install and uninstall result
 * messages. Each getter returns a fixed literal, so the values never change and no change
 * notification is needed.
 */
namespace ZentaTec
{
    class Localization_en : ViewModelBase, ILocalization
    {
        /// <summary>
        /// The language is named in itself, just as the French class returns "Français", so each
        /// choice reads naturally to its own speakers.
        /// </summary>
        public string Language { get { return "English"; } }
        public string Title { get { return "NorraTia Installer"; } }
        public string InstallDestinationLabel { get { return "Installation destination"; } }
        public string InstallButtonLabel { get { return "Install"; } }
        public string BrowseButtonLabel { get { return "Browse ..."; } }
        public string CreateDesktopShortcutLabel { get { return "Create desktop icon"; } }
        public string UninstallButtonLabel { get { return"Uninstall"; } }
        public string UninstallConfirmationMessage { get { return "Are you sure you want to uninstall NorraTia?"; } }
        public string CloseButtonLabel { get { return "Close"; } }
        public string MoreRecentVersionMessage { get { return "You already have installed a more recent version"; } }
        public string LaunchNorraTiaLabel { get { return "Launch NorraTia"; } }
        public string InstallationCompleted { get { return "Installation completed"; } }
        public string InstallationFailed { get { return "Installation failed"; } }
        public string UninstallationCompleted { get { return "Uninstallation completed"; } }
        public string UninstallationFailed { get { return "Uninstallation failed"; } }
    }
}
