/*
 * Supplies the French values for the same ILocalization strings as the English class, property for
 * property, each a fixed literal. Either object can stand behind the interface, and the text a
 * consumer shows depends only on which instance it holds.
 */
namespace ZentaTec
{
    class Localization_fr : ViewModelBase, ILocalization
    {
        public string Language { get { return "Français"; } }
        public string Title { get { return "Installer NorraTia"; } }
        public string InstallDestinationLabel { get { return "Dossier d'installation"; } }
        public string InstallButtonLabel { get { return "Installer"; } }
        public string BrowseButtonLabel { get { return "Parcourir ..."; } }
        public string CreateDesktopShortcutLabel { get { return "Créer un raccourci sur le bureau"; } }
        public string UninstallButtonLabel { get { return "Désinstaller"; } }
        /// <summary>
        /// The space before the question mark follows French typographic rules, so it belongs in
        /// the text and is not a typo.
        /// </summary>
        public string UninstallConfirmationMessage { get { return "Etes-vous sûr de vouloir désinstaller NorraTia ?"; } }
        public string CloseButtonLabel { get { return "Fermer"; } }
        public string MoreRecentVersionMessage { get { return "Vous avez déjà installé une version plus récente"; } }
        public string LaunchNorraTiaLabel { get { return "Démarrer NorraTia"; } }
        public string InstallationCompleted { get { return "Installation terminée"; } }
        public string InstallationFailed { get { return "L'installation a échoué"; } }
        public string UninstallationCompleted { get { return "Désinstallation terminée"; } }
        public string UninstallationFailed { get { return "La désinstallation a échoué"; } }
    }
}
