/*
 * A view model for the backups screen that lists stored backups, creates new ones, imports a
 * user-picked XML file and shows help. On navigation to the page it subscribes to the service's
 * BackupRemoved event and rebuilds Backups from the service; on navigation away it unsubscribes.
 * Created and imported backups are inserted at the top of Backups, and removal events drop the
 * matching entry. While CreateBackup runs, IsBusy disables both the backup and import commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using ValtaVik.Navigation;
using ValtaVik.Services.Backup;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.ViewModels.Account;
using Prism.Mvvm;
using Prism.Navigation;
using Reactive.Bindings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace ValtaVik.ViewModels
{
    public class BackupsViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private static readonly ILog Log = new Log<BackupsViewModel>();
        private readonly IBackupService _backupService;
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;
        private readonly ISessionService _sessionService;
        public static BackupsViewModel Instance { get; }


        public BackupsViewModel(IBackupService backupService, INavigationService navigationService, NavigationHelper navigationHelper, ISessionService sessionService)
        {
            _backupService = backupService;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;
            _sessionService = sessionService;
            IsBusy = new ReactiveProperty<bool>();
            // CanExecute follows the inverse of IsBusy, so setting IsBusy to true disables this
            // command and the import command.
            BackupCommand = IsBusy.Select(x => !x).ToReactiveCommand();
            BackupCommand.Subscribe(CreateBackup);
            ImportBackupCommand = IsBusy.Select(x => !x).ToReactiveCommand();
            ImportBackupCommand.Subscribe(ImportBackup);
            HelpCommand = new ReactiveCommand();
            HelpCommand.Subscribe(Help);
        }
        public ReactiveProperty<bool> IsBusy { get; }

        public ReactiveCommand BackupCommand { get; }

        public ReactiveCommand ImportBackupCommand { get; }

        public ReactiveCommand HelpCommand { get; }
        /// <summary>
        /// Must be set before Help runs or an import fails, because both call it without a null
        /// check.
        /// </summary>
        public Views.Backups View { get; set; }

        /// <summary>
        /// Stays null until OnNavigatedTo first runs, and the create, import and removal handlers
        /// all use it directly.
        /// </summary>
        public ObservableCollection<BackupViewModel> Backups { get; private set; }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Mirrors the subscription in OnNavigatedTo, so repeated visits don't stack handlers
            // and a hidden page stops reacting to removals.
            _backupService.BackupRemoved -= OnBackupRemoved;
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _sessionService.TrackEvent("Opening account page");
            _backupService.BackupRemoved += OnBackupRemoved;
            // The Select is lazy; the ObservableCollection constructor below runs it and creates
            // one item view model per backup.
            var backups = _backupService.GetAvailableBackups().Select(CreateBackupViewModel);
            Backups = new ObservableCollection<BackupViewModel>(backups);
            // The auto-property setter raises no notification, so the binding only sees the new
            // collection through this call.
            RaisePropertyChanged(nameof(Backups));
        }

        /// <summary>
        /// Being async void, nothing outside can observe failures, so every exception is logged
        /// here. The finally block re-enables the commands even when creation throws.
        /// </summary>
        private async void CreateBackup()
        {
            _sessionService.TrackEvent("Creating backup");
            IsBusy.Value = true;
            try
            {
                Log.Info("User requesting backup creation", nameof(CreateBackup));
                var backupIdentifier = await _backupService.CreateBackup();
                // Index 0 puts the newest backup first in the list.
                Backups.Insert(0, CreateBackupViewModel(backupIdentifier));
                Log.Info($"Backup {backupIdentifier.CreationTimeUtc} created", nameof(CreateBackup));
            }
            catch (Exception ex)
            {
                Log.Error("Exception creating backup", ex, nameof(CreateBackup));
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        private async void Help()
        {
            View.ShowHelp();
        }

        private async void ImportBackup()
        {
	        try
	        {
		        _sessionService.TrackEvent("Backup import started");
		        Log.Info("User clicked on import backup", nameof(ImportBackup));
				
				// Each platform filters differently: a MIME type on Android, a type identifier on
				// iOS and a file extension on UWP.
				var result = await FilePicker.PickAsync(new PickOptions
				{
					FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
				{
					{ DevicePlatform.Android, new[] { "text/xml"} },
					{ DevicePlatform.iOS, new[] { "public.text" } },
					{ DevicePlatform.UWP, new[] { ".xml" } }
					}),
					PickerTitle = "Select a file to import"
				});

		        // A null result means the user closed the picker, so the method returns without
		        // showing the error dialog.
		        if (result == null)
		        {
			        Log.Info("User cancelled file picking", nameof(ImportBackup));
			        return;
		        }

				using var stream = await result.OpenReadAsync();
				using (var memStream = new MemoryStream())
				{
					// The whole file is buffered in memory because the service takes the backup as
					// a byte array.
					stream.CopyTo(memStream);
					var backupIdentifier = _backupService.ImportBackup(memStream.ToArray());
					Log.Info($"Backup with creationTime {backupIdentifier.CreationTimeUtc} ({backupIdentifier.PortfolioCount} portfolios," +
						$" {backupIdentifier.AssetCount} assets) imported successfully", nameof(ImportBackup));
					Backups.Insert(0, CreateBackupViewModel(backupIdentifier));
				}
				_sessionService.TrackEvent("Backup import finished");
			}
			catch (Exception ex)
	        {
		        // Failures while picking, reading or importing all end here, and the user may then
		        // open the help page.
		        Log.Error("Exception importing file", ex, nameof(ImportBackup));
		        var goToHelp = await View.DisplayAlert("Error importing",
			        "The file selected could not be imported. Do you want to go to the help page?", "Go to help page",
			        "Cancel");
		        if (goToHelp)
		        {
			        await _navigationService.NavigateAsync(_navigationHelper.GetHelpUri());
		        }
	        }
        }

        private void OnBackupRemoved(BackupIdentifier backupIdentifier)
        {
            _sessionService.TrackEvent("Backup deleted");
            // Only the first matching entry is removed; an identifier with no entry in the list
            // changes nothing.
            var existingBackupViewModel = Backups.FirstOrDefault(x => x.BackupIdentifier == backupIdentifier);
            if (existingBackupViewModel != null)
            {
                Backups.Remove(existingBackupViewModel);
            }
        }

        private BackupViewModel CreateBackupViewModel(BackupIdentifier backupIdentifier)
        {
            // Passes this view model along, so each item has a reference back to the screen that
            // lists it.
            return new BackupViewModel(_backupService, backupIdentifier, _navigationService, _navigationHelper, _sessionService, this);
        }
    }
}
