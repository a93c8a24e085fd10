/*
 * Declares every user-facing string of the installer window as a read-only property, so one
 * implementation per language supplies all of the text at once.
 */
namespace ZentaTec
{
    internal interface ILocalization
    {
        string Language { get; }

        string Title { get; }

        string InstallDestinationLabel { get; }

        string InstallButtonLabel { get; }

        string BrowseButtonLabel { get; }

        string CreateDesktopShortcutLabel { get; }

        string UninstallButtonLabel { get; }

        string UninstallConfirmationMessage { get; }

        string CloseButtonLabel { get; }

        string MoreRecentVersionMessage { get; }

        string LaunchNorraTiaLabel { get; }

        /// <summary>
        /// Shown after an install apply whose status is zero; a nonzero status shows
        /// InstallationFailed instead.
        /// </summary>
        string InstallationCompleted { get; }

        string InstallationFailed { get; }

        string UninstallationCompleted { get; }

        string UninstallationFailed { get; }
    }
}
