/*
 * Runs the launcher window for a game client: it checks versions, downloads and unpacks the
 * client, its patches and the launcher, starts the game, pings the server and shows news and
 * notes. The constructor queues start-up handlers on a Worker, and later steps add more handlers
 * to the same queue. Each download recreates the shared WebClient and restarts the shared Clock.
 * The completion handler then queues the matching install step. Version numbers come from the
 * static Settings, which GetLocals and GetRemotes refresh. UI changes go through Dispatcher.Invoke
 * (in UpdateLabels, SetButtons and the progress handlers), so they can be called from worker,
 * timer and download-event threads.
 */
using TalroRio.Core;
using TalroRio.Enums;
using TalroRio.IO;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TalroRio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public Worker Worker;
        /// <summary>
        /// Timer for the current download. It is started when a download begins and Reset (stopped
        /// and zeroed) when the download completes, and the progress handlers divide by its elapsed
        /// seconds to show speed.
        /// </summary>
        public Stopwatch Clock = new Stopwatch();
        /// <summary>
        /// Shared download client. Each download disposes the previous instance and builds a new
        /// one, so only that download's completed and progress handlers are attached.
        /// </summary>
        public WebClient WebClient;
        public Timer PingTimer;
        public bool WorldOnline = false;
        public bool LogonOnline = false;
        /// <summary>
        /// Set while a full client download is running so DownloadClient ignores a second request.
        /// InstallClient and the client download error path clear it.
        /// </summary>
        public bool Downloading = false;

        public MainWindow()
        {
            // Settings.MainWindow is set before anything else because the rest of start-up works
            // through Settings and the window's controls.
            InitializeComponent();
            Settings.MainWindow = this;
            ExceptionManager.Init();
            // With no argument SetButtons uses ButtonType.None, which hides every action button
            // and the progress bar until a start-up task shows the right one.
            SetButtons();
            // Creates a first WebClient so that the Dispose call at the start of each download
            // always has an instance to dispose.
            WebClient = new WebClient();
            Worker = new Worker();
            // The queued handlers share DoWorkEventArgs signatures and are queued in order:
            // settings, ping, launcher check, client check, then posts. The version checks rely on
            // the Settings values that LoadSettings fetches first.
            Worker.EnqueueTask(LoadSettings);
            Worker.EnqueueTask(InitPing);
            Worker.EnqueueTask(CheckForLauncherUpdates);
            Worker.EnqueueTask(CheckForClientUpdates);
            Worker.EnqueueTask(LoadPosts);
            // Starts processing the queue. Tasks queued later, such as downloads and installs, are
            // added with a second argument of true.
            Worker.PerformNextTask(null, null);
            Worker.EnqueueTask(LoadPosts);
        }

        /// <summary>
        /// GetRemotes failing leaves only the Play button, so the game can still be started
        /// offline. If remotes load but GetLocals fails, the Download button is offered.
        /// </summary>
        private void LoadSettings(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!Settings.GetRemotes())
                SetButtons(ButtonType.Play);
            else if (!Settings.GetLocals())
                SetButtons(ButtonType.Download);
        }

        /// <summary>
        /// Runs only when Settings reports a connection. For example, installed launcher version 3
        /// with latest 4 queues DownloadLauncher.
        /// </summary>
        private void CheckForLauncherUpdates(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (Settings.Connected)
                if (Settings.LauncherVersion < Settings.LatestLauncherVersion)
                {
                    UpdateLabels(statuslbl, "Launcher update available, updating...");
                    Worker.EnqueueTask(DownloadLauncher, true);
                }
        }

        /// <summary>
        /// The version labels are refreshed first, then the client state is read from whether
        /// Conquer.exe exists under ClientPath.
        /// </summary>
        private void CheckForClientUpdates(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!Settings.Connected) return;
            UpdateLabels();
            if (System.IO.File.Exists(Settings.ClientPath + "\\Conquer.exe"))
            {
                // Play is offered only when the installed and latest client versions are equal and
                // TestNextPatch is off. If TestNextPatch is on, an update is queued even at an
                // equal version, and DownloadUpdate then decides whether a next patch exists.
                if (Settings.LatestClientVersion == Settings.ClientVersion && !Settings.TestNextPatch)
                    SetButtons(ButtonType.Play);
                else
                    Worker.EnqueueTask(DownloadUpdate, true);
            }
            else
                SetButtons(ButtonType.Download);
        }

        #region Client Download - Install
        /// <summary>
        /// Downloads the full client archive to Temp\Clients\Client.7z under ClientPath. It returns
        /// at once if a client download is already running. Failures that happen while starting the
        /// download are logged and shown in the status label.
        /// </summary>
        private void DownloadClient(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            try
            {
                if (Downloading) return;
                WebClient.Dispose();
                WebClient = new WebClient();
                // DownloadPath is shared with InstallClient, which reads the archive back from
                // this same folder.
                Settings.DownloadPath = Settings.ClientPath + "Temp\\Clients\\";
                if (!System.IO.Directory.Exists(Settings.DownloadPath))
                    System.IO.Directory.CreateDirectory(Settings.DownloadPath);
                Downloading = true;
                // Hides the buttons and shows the progress bar, which starts 5 units wide.
                SetButtons(ButtonType.None, true);
                Clock.Start();
                WebClient.DownloadFileCompleted += DownloadClientOnComplete;
                WebClient.DownloadProgressChanged += DownloadClientOnProgress;
                // DownloadFileAsync returns immediately, and the rest of the flow continues in
                // DownloadClientOnComplete.
                WebClient.DownloadFileAsync(new Uri(Settings.PublicClientAddress), Settings.DownloadPath + "Client.7z");
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Unpacks Client.7z from DownloadPath into ClientPath, then reloads local and remote
        /// settings to see whether patches are still needed on top of the fresh client.
        /// </summary>
        private void InstallClient(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            try
            {
                Downloading = false;
                SetButtons(ButtonType.None);
                UpdateLabels(statuslbl, "Decompressing Game Client... This may take several minutes.");
                // Compression.Decompress reports failure through its return value. On false, the
                // buttons stay hidden and only the error text is shown.
                if (!Compression.Decompress(Settings.DownloadPath + "Client.7z", Settings.ClientPath))
                {
                    UpdateLabels(statuslbl, "ERROR: Decompressing client. Check log file for more information.");
                    return;
                }
                Settings.GetLocals();
                Settings.GetRemotes();
                // A freshly unpacked client can be older than the latest version. For example,
                // client 5 against latest 7 queues DownloadUpdate, which then goes through the
                // patches one at a time.
                if (Settings.ClientVersion < Settings.LatestClientVersion)
                {
                    SetButtons();
                    Worker.EnqueueTask(DownloadUpdate, true);
                }
                else
                {
                    SetButtons(ButtonType.Play);
                    UpdateLabels(statuslbl, "Success! - Ready to play!");
                }                   
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Handles the end of the client download. On error it restores the Download button so the
        /// user can retry. On success it queues InstallClient instead of unpacking on the event
        /// thread.
        /// </summary>
        private void DownloadClientOnComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    ExceptionManager.LogException(e.Error);
                    Clock.Reset();
                    Downloading = false;
                    // SetButtons only shows buttons for types other than None, so the first call
                    // hides everything and the second shows just Download.
                    SetButtons();
                    SetButtons(ButtonType.Download);
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    return;
                }
                Clock.Reset();
                WebClient.Dispose();
                Worker.EnqueueTask(InstallClient, true);
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Progress handler for the client download. The bar width is the percentage times 5.75, so
        /// 50% gives 287.5 and 100% gives 575.
        /// </summary>
        private void DownloadClientOnProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressPercentage.Width = e.ProgressPercentage * 5.75;
            });
            // Sizes are bytes divided by 1024 twice and rounded to two places, and speed is bytes
            // divided by 1024 per elapsed second. For example, 2,097,152 bytes after 4 seconds
            // shows 2 and 512.00.
            UpdateLabels(statuslbl, string.Format("Downloading Game Client - ({0} / {1}) - {2}% downloaded @ {3} Kbps", Math.Round(((double)e.BytesReceived / 1024 / 1024), 2), Math.Round(((double)e.TotalBytesToReceive / 1024 / 1024), 2), e.ProgressPercentage, ((double)e.BytesReceived / 1024 / (Clock.Elapsed.TotalSeconds)).ToString("0.00")));
        }
        #endregion
        #region Update Download - Install
        /// <summary>
        /// Downloads the single patch numbered NextClientVersion to Temp\Patches under ClientPath,
        /// for example 12.7z. It returns without downloading when the installed version already
        /// equals NextClientVersion.
        /// </summary>
        private void DownloadUpdate(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            Settings.GetRemotes();
            if (Settings.ClientVersion == Settings.NextClientVersion) return;
            // Any running Conquer process is killed after a three-second pause that leaves the
            // status message on screen, because the patch overwrites the client's files.
            var gameProcesses = Process.GetProcessesByName("Conquer");
            if (gameProcesses.Length > 0)
            {
                UpdateLabels(statuslbl, "Cannot update while Conquer is running, Closing all Conquer processes.");
                System.Threading.Thread.Sleep(3000);
                foreach (var process in gameProcesses)
                    process.Kill();
            }
            Settings.DownloadPath = Settings.ClientPath + "\\Temp\\Patches\\";
            if (!System.IO.Directory.Exists(Settings.DownloadPath))
                System.IO.Directory.CreateDirectory(Settings.DownloadPath);
            SetButtons(ButtonType.None, true);
            Clock.Start();
            WebClient.Dispose();
            WebClient = new WebClient();
            WebClient.DownloadFileCompleted += DownloadUpdateOnComplete;
            WebClient.DownloadProgressChanged += DownloadUpdateOnProgress;
            WebClient.DownloadFileAsync(new Uri(Settings.PublicPatchAddress + (Settings.NextClientVersion) + ".7z"), Settings.DownloadPath + Settings.NextClientVersion + ".7z");
        }

        /// <summary>
        /// Unpacks the downloaded patch over ClientPath and applies its deletion list. It then
        /// raises ClientVersion to NextClientVersion and either queues the next patch or shows
        /// Play.
        /// </summary>
        private void InstallUpdate(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            UpdateLabels(statuslbl, "Applying Client Update...");
            if (!Compression.Decompress(Settings.DownloadPath + Settings.NextClientVersion + ".7z", Settings.ClientPath))
                UpdateLabels(statuslbl, "ERROR: Applying update failed. Check log file for more information.");
            else
            {
                // Each non-empty line of ToDelete.txt is appended to ClientPath. A matching file
                // is deleted, and a matching folder is deleted together with its contents. The
                // list itself is removed afterwards so a later patch does not apply it again.
                if (System.IO.File.Exists(Settings.ClientPath + "\\ToDelete.txt"))
                {
                    var pathsToDelete = System.IO.File.ReadAllLines(Settings.ClientPath + "\\ToDelete.txt");
                    foreach (var relativePath in pathsToDelete)
                    {
                        if (string.IsNullOrEmpty(relativePath))
                            continue;
                        if (System.IO.File.Exists(Settings.ClientPath + relativePath))
                            System.IO.File.Delete(Settings.ClientPath + relativePath);
                        else if (System.IO.Directory.Exists(Settings.ClientPath + relativePath))
                            System.IO.Directory.Delete(Settings.ClientPath + relativePath, true);
                    }
                    System.IO.File.Delete(Settings.ClientPath + "\\ToDelete.txt");
                }
                // Only the in-memory ClientVersion is raised here. The comparison below uses it to
                // chain patches, for example 10 to 11 to 12 when the latest is 12, with each step
                // being a new download and install.
                Settings.ClientVersion = Settings.NextClientVersion;
                UpdateLabels(statuslbl, "Applying Client Update...Done!");
                if (Settings.ClientVersion < Settings.LatestClientVersion)
                    Worker.EnqueueTask(DownloadUpdate, true);
                else
                {
                    UpdateLabels(statuslbl, "Success! - Ready to play!");
                    SetButtons();
                    SetButtons(ButtonType.Play);
                }
            }
        }

        /// <summary>
        /// Handles the end of a patch download. On error it shows the Update button so the user can
        /// retry. On success it queues InstallUpdate.
        /// </summary>
        private void DownloadUpdateOnComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    ExceptionManager.LogException(e.Error);
                    Clock.Reset();
                    SetButtons();
                    SetButtons(ButtonType.Update);
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    return;
                }
                Clock.Reset();
                WebClient.Dispose();
                Worker.EnqueueTask(InstallUpdate, true);
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Same bar width and size and speed arithmetic as the client progress handler. The label
        /// shows ClientVersion plus one as the patch number.
        /// </summary>
        private void DownloadUpdateOnProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressPercentage.Width = e.ProgressPercentage * 5.75;
            });
            UpdateLabels(statuslbl, string.Format("Downloading Client Update {0} - ({1} / {2}) - {3}% downloaded @ {4} Kbps", Settings.ClientVersion + 1, Math.Round(((double)e.BytesReceived / 1024 / 1024), 2), Math.Round(((double)e.TotalBytesToReceive / 1024 / 1024), 2), e.ProgressPercentage, ((double)e.BytesReceived / 1024 / (Clock.Elapsed.TotalSeconds)).ToString("0.00")));
        }
        #endregion
        #region Launcher Download - Install
        /// <summary>
        /// Downloads the launcher archive for NextLauncherVersion to Temp\Launchers\Launcher.7z
        /// under ClientPath. It returns if the launcher is already at that version.
        /// </summary>
        private void DownloadLauncher(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            try
            {
                Settings.GetRemotes();
                if (Settings.LauncherVersion == Settings.NextLauncherVersion) return;
                Settings.DownloadPath = Settings.ClientPath + "Temp\\Launchers\\";
                if (!System.IO.Directory.Exists(Settings.DownloadPath))
                    System.IO.Directory.CreateDirectory(Settings.DownloadPath);
                SetButtons(ButtonType.None, true);
                Clock.Start();
                WebClient.Dispose();
                WebClient = new WebClient();
                WebClient.DownloadFileCompleted += DownloadLauncherOnComplete;
                WebClient.DownloadProgressChanged += DownloadLauncherOnProgress;
                WebClient.DownloadFileAsync(new Uri(Settings.PublicLauncherAddress + (Settings.NextLauncherVersion) + ".7z"), Settings.DownloadPath + "Launcher.7z");
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Starts Updater.exe from ClientPath when it exists, then exits the process with code 0 in
        /// either case, so the updater can work on the launcher's files.
        /// </summary>
        private void InstallLauncher(object sender = null, System.ComponentModel.DoWorkEventArgs e = null)
        {
            try
            {
                UpdateLabels(statuslbl, "Launcher update downloaded, Running updater...");
                if (System.IO.File.Exists(Settings.ClientPath + "\\Updater.exe"))
                {
                    var info = new ProcessStartInfo
                    {
                        FileName = Settings.ClientPath + "\\Updater.exe",
                        WorkingDirectory = System.IO.Path.GetDirectoryName(Settings.ClientPath + "\\Updater.exe"),
                    };
                    var process = new Process { StartInfo = info };
                    process.Start();
                }
                Environment.Exit(0);
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// On success this clears every task still waiting in the Worker queue before queuing
        /// InstallLauncher. Queued client checks or post loading therefore do not run before the
        /// launcher exits. On error only the status text is updated.
        /// </summary>
        private void DownloadLauncherOnComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    ExceptionManager.LogException(e.Error);
                    Clock.Reset();
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    return;
                }
                Clock.Reset();
                WebClient.Dispose();
                Worker.Tasks.Clear();
                Worker.EnqueueTask(InstallLauncher, true);
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(statuslbl, "ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Same bar width and size and speed arithmetic as the other progress handlers. The label
        /// shows LauncherVersion plus one.
        /// </summary>
        private void DownloadLauncherOnProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressPercentage.Width = e.ProgressPercentage * 5.75;
            });
            UpdateLabels(statuslbl, string.Format("Downloading Launcher Update {0} - ({1} / {2}) - {3}% downloaded @ {4} Kbps", Settings.LauncherVersion + 1, Math.Round(((double)e.BytesReceived / 1024 / 1024), 2), Math.Round(((double)e.TotalBytesToReceive / 1024 / 1024), 2), e.ProgressPercentage, ((double)e.BytesReceived / 1024 / (Clock.Elapsed.TotalSeconds)).ToString("0.00")));
        }
        #endregion
        #region Play Client
        /// <summary>
        /// Starts the game client. bypass is true when there is no connection: the version check is
        /// skipped and Conquer.exe is started from the current directory instead of ClientPath.
        /// </summary>
        private void Play(bool bypass = false)
        {
            try
            {
                var dir = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory());
                var files = dir.GetFiles("*.*");
                // Defender.dll and libmysql.dll are removed from the working directory before
                // launch. Their attributes are first set to Normal because File.Delete fails on
                // read-only files.
                foreach (var z in files.Where(x => x.Name == "Defender.dll" || x.Name == "libmysql.dll"))
                {
                    var f = dir.FullName + "\\" + z.Name;
                    if (System.IO.File.Exists(f))
                    {
                        System.IO.File.SetAttributes(f, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(f);
                    }
                }
                // When connected, versions are reloaded first. A client that is behind gets an
                // update queued instead of being launched, and the user presses Play again once
                // the patches are done.
                if (!bypass)
                {
                    Settings.GetLocals();
                    Settings.GetRemotes();
                    if (Settings.ClientVersion < Settings.LatestClientVersion)
                        Worker.EnqueueTask(DownloadUpdate, true);
                    else
                    {
                        SetButtons(ButtonType.Play);
                        if (System.IO.File.Exists(Settings.ClientPath + "\\Conquer.exe"))
                        {
                            var info = new ProcessStartInfo
                            {
                                FileName = Settings.ClientPath + "\\Conquer.exe",
                                Arguments = "blacknull",
                                WorkingDirectory = System.IO.Path.GetDirectoryName(Settings.ClientPath + "\\Conquer.exe"),
                            };
                            var process = new Process { StartInfo = info };
                            // The game is started with a fixed command-line argument. The launcher
                            // then exits unless the user has turned on Settings.Presist.
                            process.Start();
                            if (!Settings.Presist)
                                Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    SetButtons(ButtonType.Play);
                    if (System.IO.File.Exists(Environment.CurrentDirectory + "\\Conquer.exe"))
                    {
                        var info = new ProcessStartInfo
                        {
                            FileName = Environment.CurrentDirectory + "\\Conquer.exe",
                            Arguments = "blacknull",
                            WorkingDirectory = System.IO.Path.GetDirectoryName(Environment.CurrentDirectory + "\\Conquer.exe"),
                        };
                        var process = new Process { StartInfo = info };
                        process.Start();
                        if (!Settings.Presist)
                            Environment.Exit(0);
                    }
                }
            }
            catch (Exception x)
            {
                // Launch failures are only logged, and the status label is left unchanged.
                ExceptionManager.LogException(x);
            }
        }
        #endregion
        #region Ping
        /// <summary>
        /// Pings right away and then every 30 seconds on a System.Timers.Timer, whose Elapsed event
        /// fires on a thread-pool thread.
        /// </summary>
        private void InitPing(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            PingTimer = new Timer();
            PingTimer.Elapsed += Ping;
            PingTimer.Interval = 30000;
            PingTimer.Start();
            Ping(null, null);
        }
        /// <summary>
        /// async void lets this method be the timer handler. The try block catches failures in the
        /// DNS lookup, in First when no IPv4 address exists, and in the ping, and shows N/A in the
        /// ping and status labels.
        /// </summary>
        private async void Ping(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Settings.Connected)
                {
                    string host = "cloud.gameserver.example";
                    // Uses the first IPv4 address the DNS lookup returns. IPv6 entries are
                    // skipped.
                    System.Net.IPAddress ipAddress = Dns.GetHostEntry(host).AddressList.First(addr => addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    PingReply r;
                    using (Ping p = new Ping())
                    {
                        r = await p.SendPingAsync(ipAddress);
                    }
                    Dispatcher.Invoke(() =>
                    {
                        // Any completed reply is reported as Online, including one whose status is
                        // not Success. RoundtripTime is shown in milliseconds.
                        PingLabel2.Content = r.RoundtripTime;
                        StatusOnline.Content = "Online";
                        StatusOnline.Foreground = new SolidColorBrush(Colors.Green);
                        StatusOnline_Copy.Content = "Online";
                        StatusOnline_Copy.Foreground = new SolidColorBrush(Colors.Green);
                    });
                }
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                UpdateLabels(PingLabel2, "N/A");
                UpdateLabels(StatusOnline, "N/A");
            }
        }
        #endregion
        #region News - Notes
        /// <summary>
        /// Sets the nav arrows to the News state, fetches news and notes through Settings, and then
        /// binds both lists on the UI thread.
        /// </summary>
        private void LoadPosts(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            SetButtons(ButtonType.News);
            Settings.GetNews();
            Settings.GetNotes();
            Dispatcher.Invoke(() => { NewsBox.ItemsSource = Settings.Posts; NotesBox.ItemsSource = Settings.Notes; });
        }
        #endregion
        #region Progress Controls
        /// <summary>
        /// Sets the given label's text, with null content shown as empty, and always rewrites both
        /// version labels in current / latest form. Calling it with no arguments only refreshes the
        /// versions.
        /// </summary>
        public void UpdateLabels(System.Windows.Controls.Label label = null, string content = "")
        {
            Dispatcher.Invoke(() =>
            {
                if (label != null)
                    label.Content = content ?? "";
                ClientVersionlbl.Content = String.Format("Client Version: {0} / {1}", Settings.ClientVersion, Settings.LatestClientVersion);
                LauncherVersionlbl.Content = String.Format("Launcher Version: {0} / {1}", Settings.LauncherVersion, Settings.LatestLauncherVersion);
            });
        }

        /// <summary>
        /// ButtonType.None hides every action, hover and progress element. The other types only
        /// make their own elements visible and hide nothing, which is why callers reset with
        /// SetButtons() before showing a single button.
        /// </summary>
        private void SetButtons(ButtonType buttonType = ButtonType.None, bool progress = false)
        {
            Dispatcher.Invoke(() =>
            {
                switch (buttonType)
                {
                    case ButtonType.None:
                        InstallButtonHover.Visibility = Visibility.Hidden;
                        DownloadButtonHover.Visibility = Visibility.Hidden;
                        DownloadButtonNormal.Visibility = Visibility.Hidden;
                        UpdateButtonHover.Visibility = Visibility.Hidden;
                        PlayButtonHover.Visibility = Visibility.Hidden;
                        InstallButtonNormal.Visibility = Visibility.Hidden;
                        UpdateButtonNormal.Visibility = Visibility.Hidden;
                        PlayButtonNormal.Visibility = Visibility.Hidden;
                        MinimizeButtonHover.Visibility = Visibility.Hidden;
                        CloseButtonHover.Visibility = Visibility.Hidden;
                        NextPostButtonHover.Visibility = Visibility.Hidden;
                        PrevPostButtonHover.Visibility = Visibility.Hidden;
                        progresslbl.Visibility = Visibility.Hidden;
                        ProgressBar.Visibility = Visibility.Hidden;
                        ProgressPercentage.Visibility = Visibility.Hidden;
                        SettingsCog.Visibility = Visibility.Hidden;
                        Presist.Visibility = Visibility.Hidden;
                        break;
                    case ButtonType.Download:
                        DownloadButtonNormal.Visibility = Visibility.Visible;
                        break;
                    case ButtonType.Install:
                        InstallButtonNormal.Visibility = Visibility.Visible;
                        break;
                    case ButtonType.Update:
                        UpdateButtonNormal.Visibility = Visibility.Visible;
                        break;
                    // News and Notes show which tab is selected by leaving that side's arrow in
                    // its hover image. The nav mouse handlers check this state.
                    case ButtonType.News:
                        NavLeftHover.Visibility = Visibility.Visible;
                        NavLeftNormal.Visibility = Visibility.Hidden;
                        NavRightHover.Visibility = Visibility.Hidden;
                        NavRightNormal.Visibility = Visibility.Visible;
                        break;
                    case ButtonType.Notes:
                        NavLeftHover.Visibility = Visibility.Hidden;
                        NavLeftNormal.Visibility = Visibility.Visible;
                        NavRightHover.Visibility = Visibility.Visible;
                        NavRightNormal.Visibility = Visibility.Hidden;
                        break;
                    case ButtonType.Play:
                        PlayButtonNormal.Visibility = Visibility.Visible;
                        SettingsCog.Visibility = Visibility.Visible;
                        Presist.Visibility = Visibility.Visible;
                        break;
                }
                // progress can be combined with any type. It shows the progress label and bar and
                // resets the fill to a 5-unit sliver so earlier progress is cleared.
                if (progress)
                {
                    progresslbl.Visibility = Visibility.Visible;
                    ProgressBar.Visibility = Visibility.Visible;
                    ProgressPercentage.Visibility = Visibility.Visible;
                    ProgressPercentage.Width = 5;
                }
            });
        }

        private void NextPost()
        {

        }

        private void PrevPost()
        {

        }

        private void Minimize()
        {
            WindowState = WindowState.Minimized;
        }
        #endregion
        #region Main Window Control Events
        private void MainGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the button state is checked
            // first. This lets the borderless window be dragged from the grid.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Each button is a pair of Normal and Hover elements. Entering the Normal one swaps in
        /// Hover, leaving Hover swaps back, and clicks are handled on the Hover element.
        /// </summary>
        private void InstallButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            InstallButtonNormal.Visibility = Visibility.Hidden;
            InstallButtonHover.Visibility = Visibility.Visible;
        }

        private void InstallButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            InstallButtonHover.Visibility = Visibility.Hidden;
            InstallButtonNormal.Visibility = Visibility.Visible;
        }

        private void InstallButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            InstallClient();
        }

        private void DownloadButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DownloadButtonNormal.Visibility = Visibility.Hidden;
            DownloadButtonHover.Visibility = Visibility.Visible;
        }

        private void DownloadButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DownloadButtonHover.Visibility = Visibility.Hidden;
            DownloadButtonNormal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The client download goes through the Worker queue, so it runs after any task already
        /// waiting.
        /// </summary>
        private void DownloadButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Worker.EnqueueTask(DownloadClient, true);
        }

        private void UpdateButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateButtonNormal.Visibility = Visibility.Hidden;
            UpdateButtonHover.Visibility = Visibility.Visible;
        }

        private void UpdateButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateButtonHover.Visibility = Visibility.Hidden;
            UpdateButtonNormal.Visibility = Visibility.Visible;
        }

        private void UpdateButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Worker.EnqueueTask(DownloadUpdate, true);
        }

        private void PlayButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PlayButtonNormal.Visibility = Visibility.Hidden;
            PlayButtonHover.Visibility = Visibility.Visible;
        }

        private void PlayButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PlayButtonHover.Visibility = Visibility.Hidden;
            PlayButtonNormal.Visibility = Visibility.Visible;
        }

        private void PlayButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no connection, Play(true) skips the version check and launches from the current
            // directory.
            if (Settings.Connected)
                Play();
            else
                Play(true);
        }

        private void MinimizeButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MinimizeButtonNormal.Visibility = Visibility.Hidden;
            MinimizeButtonHover.Visibility = Visibility.Visible;
        }

        private void MinimizeButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MinimizeButtonHover.Visibility = Visibility.Hidden;
            MinimizeButtonNormal.Visibility = Visibility.Visible;
        }

        private void MinimizeButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Minimize();
        }

        private void CloseButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseButtonNormal.Visibility = Visibility.Hidden;
            CloseButtonHover.Visibility = Visibility.Visible;
        }

        private void CloseButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseButtonHover.Visibility = Visibility.Hidden;
            CloseButtonNormal.Visibility = Visibility.Visible;
        }

        private void CloseButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void NextPostButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NextPostButtonNormal.Visibility = Visibility.Hidden;
            NextPostButtonHover.Visibility = Visibility.Visible;
        }

        private void NextPostButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NextPostButtonHover.Visibility = Visibility.Hidden;
            NextPostButtonNormal.Visibility = Visibility.Visible;
        }

        private void NextPostButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NextPost();
        }

        private void PrevPostButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PrevPostButtonNormal.Visibility = Visibility.Hidden;
            PrevPostButtonHover.Visibility = Visibility.Visible;
        }

        private void PrevPostButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PrevPostButtonHover.Visibility = Visibility.Hidden;
            PrevPostButtonNormal.Visibility = Visibility.Visible;
        }

        private void PrevPostButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PrevPost();
        }

        private void RegisterButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void RegisterButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void RegisterButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the registration web page with the shell's default handler.
            Process.Start("https://www.gameserver.example/");
        }

        private void SettingsCog_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Starts the configuration tool from the current directory rather than ClientPath.
            Process.Start(Environment.CurrentDirectory + "/ConfigurationManager.exe");
        }

        private void SettingsCog_MouseEnter(object sender, MouseEventArgs e)
        {
            SettingsCog.Opacity += 1;
        }

        private void SettingsCog_MouseLeave(object sender, MouseEventArgs e)
        {
            SettingsCog.Opacity -= 1;
        }

        /// <summary>
        /// Toggles Settings.Presist, which Play reads to decide whether the launcher stays open
        /// after starting the game. Opacity is moved in the same direction as the new setting.
        /// </summary>
        private void Presist_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Settings.Presist)
            {
                Settings.Presist = false;
                Presist.Opacity -= 1;
            }
            else
            {
                Settings.Presist = true;
                Presist.Opacity += 1;
            }
        }

        private void Presist_MouseEnter(object sender, MouseEventArgs e)
        {
            Presist.Opacity += 1;
        }

        private void Presist_MouseLeave(object sender, MouseEventArgs e)
        {
            Presist.Opacity -= 1;
        }
        #endregion
        #region News - Notes
        private void NewsButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void NewsButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void NewsButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void PatchButtonNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void PatchButtonHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void PatchButtonHover_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void NavLeftNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NavLeftNormal.Visibility = Visibility.Hidden;
            NavLeftHover.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaving the left arrow reverts it only while the right arrow is highlighted (Notes
        /// selected). While News is selected the left arrow stays in its hover image.
        /// </summary>
        private void NavLeftHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (NavRightHover.Visibility == Visibility.Visible)
            {
                NavLeftHover.Visibility = Visibility.Hidden;
                NavLeftNormal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switches to News only when Notes is currently selected. It updates the arrows and swaps
        /// which list box is visible.
        /// </summary>
        private void NavLeftHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NavRightHover.Visibility == Visibility.Visible)
            {
                SetButtons(ButtonType.News);
                NewsBox.Visibility = Visibility.Visible;
                NotesBox.Visibility = Visibility.Hidden;
            }
        }

        private void NavRightNormal_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NavRightNormal.Visibility = Visibility.Hidden;
            NavRightHover.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirror of the left arrow: it reverts on leave only while News is selected, so the arrow
        /// for the selected tab keeps its hover image.
        /// </summary>
        private void NavRightHover_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (NavLeftHover.Visibility == Visibility.Visible)
            {
                NavRightHover.Visibility = Visibility.Hidden;
                NavRightNormal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switches to Notes only when News is currently selected, then shows NotesBox and hides
        /// NewsBox.
        /// </summary>
        private void NavRightHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NavLeftHover.Visibility == Visibility.Visible)
            {
                SetButtons(ButtonType.Notes);
                NotesBox.Visibility = Visibility.Visible;
                NewsBox.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }
}
