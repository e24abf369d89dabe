using Avalonia.Threading;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unit = System.Reactive.Unit;

namespace TalroRio.Horizon.Client.ViewModels.Settings
{
    /// <summary>
    /// Lists the shadow variants of one client path and switches the active one through the shadow
    /// manager service.
    /// </summary>
    public class ShadowsSettingsViewModel : ViewModelBase
    {
        private readonly IShadowManagerService _shadowManagerService;
        private bool _isLoading = false;
        private bool _hasPendingRefresh = false;
        private string? _pendingClientPath;
        /// <summary>
        /// Gets the title of the settings view.
        /// </summary>
        public static string Title => "Shadows Settings";
        /// <summary>
        /// currently active shadow
        /// </summary>
        private ShadowInfo? _activeShadow;
        public ShadowInfo? ActiveShadow
        {
            get => _activeShadow;
            set => this.RaiseAndSetIfChanged(ref _activeShadow, value);
        }

        /// <summary>
        /// Collection of available shadows
        /// </summary>
        private ObservableCollection<ShadowInfo> _availableShadows = new();
        public ObservableCollection<ShadowInfo> AvailableShadows
        {
            get => _availableShadows;
            set => this.RaiseAndSetIfChanged(ref _availableShadows, value);
        }

        /// <summary>
        /// currently selected shadow
        /// </summary>
        private ShadowInfo? _selectedShadow;
        public ShadowInfo? SelectedShadow
        {
            get => _selectedShadow;
            set
            {
                // CanApplyShadow depends on SelectedShadow, so it is raised after every set,
                // including sets that do not change the value.
                this.RaiseAndSetIfChanged(ref _selectedShadow, value);
                this.RaisePropertyChanged(nameof(CanApplyShadow));
            }
        }

        /// <summary>
        /// determines if the apply button should be enabled
        /// </summary>
        public bool CanApplyShadow => SelectedShadow != null && !SelectedShadow.IsActive;

        /// <summary>
        /// Command to select a shadow to apply
        /// </summary>
        public ReactiveCommand<ShadowInfo, Unit> SelectShadowCommand { get; }

        /// <summary>
        /// Command to apply the selected shadow
        /// </summary>
        public ReactiveCommand<ShadowInfo, Unit> ApplyShadowCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShadowsSettingsViewModel"/> class.
        /// </summary>
        public ShadowsSettingsViewModel(IShadowManagerService shadowManagerService)
        {

            _shadowManagerService = shadowManagerService;

            // delay to let filewatcher catch any changes made to the shadows folder
            Thread.Sleep(100);

            // initialize commands
            SelectShadowCommand = ReactiveCommand.Create<ShadowInfo>(SelectShadow);
            // Both commands run the same logic, because ApplyShadow only calls SelectShadow.
            ApplyShadowCommand = ReactiveCommand.Create<ShadowInfo>(ApplyShadow);
        }

        /// <summary>
        /// Refresh the shadows list and apply state
        /// </summary>
        public async void Refresh(string? clientPath = null)
        {
            // A call made while a load is in progress is queued, and the latest queued path is
            // loaded once the current load ends.
            if (_isLoading)
            {
                _pendingClientPath = clientPath;
                _hasPendingRefresh = true;
                return;
            }
            _isLoading = true;
            try
            {
                IReadOnlyList<ShadowInfo> shadowsList;
                try
                {
                    // The list is built on a thread-pool thread. The collection changes happen on
                    // the UI thread, because bound ObservableCollections must be changed there.
                    shadowsList = await Task.Run(() => _shadowManagerService.GetShadowsList(clientPath));

                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        AvailableShadows.Clear();
                        // Cleared first so the active item is never one that has been removed from
                        // the list.
                        ActiveShadow = null;
                        foreach (var shadow in shadowsList)
                            AvailableShadows.Add(shadow);
                        ActiveShadow = shadowsList.FirstOrDefault(s => s.IsActive);
                    });
                }
                catch
                {
                    // Any load failure leaves the previous list as it was, and no error is shown.
                    return;
                }
            }
            finally
            {
                _isLoading = false;
                if (_hasPendingRefresh)
                {
                    _hasPendingRefresh = false;
                    Refresh(_pendingClientPath);
                }
            }
        }

        /// <summary>
        /// select a shadow to apply
        /// </summary>
        private void SelectShadow(ShadowInfo shadow)
        {
            // The IsActive flags change only when the service reports success. On failure the old
            // active shadow still shows.
            if (_shadowManagerService.ApplyShadow(shadow.Name))
            {
                foreach (var s in AvailableShadows)
                {
                    s.IsActive = s.Name == shadow.Name;
                }
                ActiveShadow = shadow;
                SelectedShadow = shadow;
                // Raised because changing IsActive on the items does not raise a collection
                // change.
                this.RaisePropertyChanged(nameof(AvailableShadows));
            }
        }

        /// <summary>
        /// apply the selected shadow (explicit apply button click)
        /// </summary>
        private void ApplyShadow(ShadowInfo shadow)
        {
            SelectShadow(shadow); // apply same logic as selection
        }
    }
}
