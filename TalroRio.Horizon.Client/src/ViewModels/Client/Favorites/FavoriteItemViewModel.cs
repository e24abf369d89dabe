using TalroRio.Horizon.Domain.ClientModels;
using ReactiveUI;
using System;
using System.Reactive;

namespace TalroRio.Horizon.Client.ViewModels.Client.Favorites
{
    /// <summary>
    /// View model for individual favorite items containing server and client data.
    /// </summary>
    public class FavoriteItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the parent view model. It says whether this item matches the current
        /// selection and is not stored on the Favorite.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// The underlying record is shared with the state service, so mutations made by the parent,
        /// such as IconColor, show up in every holder.
        /// </summary>
        public Favorite Favorite { get; }

        /// <summary>
        /// Unique identifier for this favorite.
        /// </summary>
        public Guid Id => Favorite.Id;

        /// <summary>
        /// Server name for this favorite.
        /// </summary>
        public string ServerName => Favorite.ServerName;

        /// <summary>
        /// Client name for this favorite.
        /// </summary>
        public string ClientName => Favorite.ClientName;

        /// <summary>
        /// Account username for this favorite (if any).
        /// </summary>
        public string AccountUsername => Favorite.AccountUsername;

        /// <summary>
        /// Whether this favorite has an account selected.
        /// </summary>
        public bool HasAccount => !string.IsNullOrEmpty(Favorite.AccountUsername);

        /// <summary>
        /// Display name for this favorite.
        /// </summary>
        public string DisplayName => Favorite.EffectiveDisplayName;

        /// <summary>
        /// Icon color for this favorite (hex color).
        /// </summary>
        public string IconColor => Favorite.IconColor ?? "#e7000b"; // Default red color

        /// <summary>
        /// Gets or sets whether this favorite is currently selected/applied.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public ReactiveCommand<Unit, Unit> SelectCommand { get; }
        public ReactiveCommand<Unit, Unit> RemoveCommand { get; }

        /// <summary>
        /// Event raised when this favorite is selected.
        /// </summary>
        public event Action<FavoriteItemViewModel> Selected;

        /// <summary>
        /// Event raised when this favorite should be removed.
        /// </summary>
        public event Action<FavoriteItemViewModel> RemoveRequested;

        /// <summary>
        /// The commands only raise events and do no work of their own. Without subscribers,
        /// clicking does nothing. The parent attaches the handlers after construction.
        /// </summary>
        public FavoriteItemViewModel(Favorite favorite)
        {
            Favorite = favorite;

            SelectCommand = ReactiveCommand.Create(() =>
            {
                Selected?.Invoke(this);
            });

            RemoveCommand = ReactiveCommand.Create(() =>
            {
                RemoveRequested?.Invoke(this);
            });
        }
    }
}
