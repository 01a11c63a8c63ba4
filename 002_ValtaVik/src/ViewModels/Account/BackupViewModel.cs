/*
 * Represents one saved backup in a list, exposing its local creation time, its counts and a
 * summary line, plus commands to restore, share or delete it. Each command first checks the busy
 * flag owned by the parent BackupsViewModel and returns at once while it is set. All dialogs are
 * shown through that parent's View. Restoring asks whether to merge or overwrite, holds the busy
 * flag for the whole restore, navigates to the dashboard on success and reports failures in an
 * alert.
 */
using System;
using Xamarin.Forms;
using Prism.Mvvm;
using Prism.Commands;
using ValtaVik.Services.Backup;
using Prism.Navigation;
using ValtaVik.Navigation;
using Xamarin.Essentials;
using ValtaVik.Services.Session;
using System.IO;
using ValtaVik.Services.Logging;

namespace ValtaVik.ViewModels.Account
{
    public class BackupViewModel : BindableBase
    {
        private readonly IBackupService _backupService;
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;
        private readonly ISessionService _sessionService;
        private readonly BackupsViewModel _backupsViewModel;

        public static BackupViewModel Instance { get; } = null;

        public BackupViewModel(
            IBackupService backupService, 
            BackupIdentifier backupIdentifier, 
            INavigationService navigationService, 
            NavigationHelper navigationHelper,
            ISessionService sessionService,
            BackupsViewModel backupsViewModel)
        {
            _backupService = backupService;
            BackupIdentifier = backupIdentifier;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;
            _sessionService = sessionService;
            _backupsViewModel = backupsViewModel;

            // The identifier stores UTC, which is converted to local time once here, so
            // CreationTime keeps that value even if the device time zone changes later.
            CreationTime = backupIdentifier.CreationTimeUtc.ToLocalTime();
            PortfolioCount = backupIdentifier.PortfolioCount;
            AssetCount = backupIdentifier.AssetCount;

            RestoreCommand = new DelegateCommand(Restore);
            ShareCommand = new DelegateCommand(Share);
            DeleteCommand = new DelegateCommand(Delete);
        }

        public DateTime CreationTime { get; }
        public int PortfolioCount { get; }
        public int AssetCount { get; }
        public BackupIdentifier BackupIdentifier { get; }

        public DelegateCommand RestoreCommand { get; }
        public DelegateCommand ShareCommand { get; }
        public DelegateCommand DeleteCommand { get; }

        /// <summary>
        /// Built from the two counts on every read, so 3 and 12 give "3 portfolios, 12 assets".
        /// </summary>
        public string Summary => $"{PortfolioCount} portfolios, {AssetCount} assets";

        /// <summary>
        /// Deletion runs only after the user confirms the alert; the busy flag is checked here but
        /// not raised.
        /// </summary>
        public async void Delete()
        {
            if (_backupsViewModel.IsBusy.Value)
            {
                return;
            }

            var confirmation = await _backupsViewModel.View.DisplayAlert("Deleting snapshot", "Are you sure you want to delete this snapshot? You may wish to export it first before deleting", "Delete", "Cancel");

            if (confirmation)
            {
                _backupService.DeleteBackup(BackupIdentifier);
            }
        }

        public async void Restore()
        {
            if (_backupsViewModel.IsBusy.Value)
            {
                return;
            }

            _sessionService.TrackEvent("Backup restore clicked");

            var overwriteButtonText = "Clear ALL current data (overwrite)";
            var mergeButtonText = "Keep current data (merge)";

            // The action sheet returns the text of the tapped button. Cancel or a dismissal
            // matches neither branch below, so nothing is restored and the dashboard is not
            // opened.
            var action = await _backupsViewModel.View.DisplayActionSheet("Restoring backup", "Cancel", null, mergeButtonText, overwriteButtonText);

            try
            {
                // Raised inside the try so the finally block clears it whether the restore
                // succeeds, throws or was cancelled.
                _backupsViewModel.IsBusy.Value = true;

                if (action == mergeButtonText)
                {
                    // The second argument is true for the merge choice and false for the overwrite
                    // choice, matching the button texts.
                    await _backupService.RestoreBackup(BackupIdentifier, true);

                    await _navigationService.NavigateAsync(_navigationHelper.GetDashboardUri());
                }
                else if (action == overwriteButtonText)
                {
                    await _backupService.RestoreBackup(BackupIdentifier, false);

                    await _navigationService.NavigateAsync(_navigationHelper.GetDashboardUri());
                }
            }
            catch (Exception exception)
            {
                // Because the method is async void, catching here keeps a failed restore or
                // navigation from escaping to the caller; the user sees an alert instead.
                Log.Error("Failed to restore backup", exception, nameof(Restore));
                await _backupsViewModel.View.DisplayAlert("Failed to restore backup", "Failed to restore backup. If the problem persists please contact support", "OK");
            }
            finally
            {
                _backupsViewModel.IsBusy.Value = false;
            }
            
        }

        public async void Share()
        {
            if (_backupsViewModel.IsBusy.Value)
            {
                return;
            }

            _sessionService.TrackEvent("Backup share clicked");

            var shareFileRequest = new ShareFileRequest();

            // The backup file's name, without its folder, becomes the share sheet title.
            shareFileRequest.Title = Path.GetFileName(BackupIdentifier.FilePath);
            shareFileRequest.File = new ShareFile(BackupIdentifier.FilePath);

            await Xamarin.Essentials.Share.RequestAsync(shareFileRequest);
        }

        private static ILog Log = new Log<BackupViewModel>();
    }

}
