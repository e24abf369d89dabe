using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.News
{
    public class NewsViewModel : ViewModelBase
    {
        private readonly INewsService _newsService;
        private readonly IToastService _toastService;
        private ObservableCollection<PrimalNews> _newsItems = new();
        private bool _isLoading;
        private bool _hasLoaded;
        private readonly object _loadGate = new();

        public ObservableCollection<PrimalNews> NewsItems
        {
            get => _newsItems;
            set => this.RaiseAndSetIfChanged(ref _newsItems, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public ReactiveCommand<PrimalNews, System.Reactive.Unit> OpenNewsPostCommand { get; }

        public NewsViewModel(INewsService newsService, IToastService toastService)
        {
            _newsService = newsService;
            _toastService = toastService;

            OpenNewsPostCommand = ReactiveCommand.Create<PrimalNews>(OpenNewsPost);
        }

        // Kicks off a single background load if news hasn't been loaded yet and no load is running;
        // otherwise it's a no-op.
        public void BeginLoadIfNeeded()
        {
            // The check and the flag set share one lock so two concurrent calls cannot both start
            // a load.
            lock (_loadGate)
            {
                if (_hasLoaded || IsLoading) return;
                IsLoading = true;
            }

            // Runs off the calling thread; NewsItems and IsLoading are then set on the main
            // thread scheduler.
            _ = Task.Run(async () =>
            {
                try
                {
                    await LoadNewsAsync().ConfigureAwait(false);
                    // Only set after a successful load, so a failed load keeps later calls able to
                    // retry.
                    lock (_loadGate) { _hasLoaded = true; }
                }
                catch (Exception)
                {
                    // News load is secondary; failure leaves _hasLoaded false so a later
                    // activation can retry, and we surface a non-blocking toast.
                    _toastService.ShowToast("Connection Error", "Unable to load news feed. Please check your internet connection.", ToastType.Error);
                }
                finally
                {
                    // Cleared outside the lock; a call arriving between the load finishing and
                    // this line is still rejected as busy.
                    RxApp.MainThreadScheduler.Schedule(() => IsLoading = false);
                }
            });
        }

        // Clears the loaded flag and starts a fresh load.
        public void BeginRefresh()
        {
            // Has no effect while a load is running, because BeginLoadIfNeeded then returns early
            // on IsLoading.
            lock (_loadGate) { _hasLoaded = false; }
            BeginLoadIfNeeded();
        }

        public async Task LoadNewsAsync()
        {
            var newsResults = await _newsService.GetLatestNewsAsync();
            // Replaces the whole collection rather than its contents, so bindings follow the
            // NewsItems property change.
            await Observable.Start(() => NewsItems = new ObservableCollection<PrimalNews>(newsResults), RxApp.MainThreadScheduler);
        }

        private void OpenNewsPost(PrimalNews newsItem)
        {
            try
            {
                // A null item or an Id of zero or less opens nothing.
                if (newsItem?.Id > 0)
                {
                    OpenUrl($"https://news.example/news/{newsItem.Id}");
                }
            }
            catch
            {
                // Silently fail if browser can't be opened
            }
        }

        private static void OpenUrl(string url)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
            }
            catch
            {
                // Silently fail if browser can't be opened
            }
        }
    }
}
