/*
 * Drives the launcher window. At startup a chain of background tasks loads version data, checks
 * for launcher and client updates, starts pinging the game server and loads news, then chooses
 * which buttons to show. Full clients and patches are downloaded with the shared WebClient into
 * Temp subfolders and unpacked into the client folder, one patch at a time, until the local
 * version reaches the latest. Status text and buttons change through UpdateLabels and SetButtons,
 * which marshal onto the UI thread because most callers run on workers or WebClient callbacks.
 * Downloading, Clock and Settings.DownloadPath are shared between a download and its completion
 * handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TalroRio.Core;
using TalroRio.Enums;
using TalroRio.IO;

namespace TalroRio
{
	public partial class MainWindow
	{
		/// <summary>
		/// Measures time since a download started, which gives the speed in the progress text.
		/// Completion handlers reset it so the next download starts from zero.
		/// </summary>
		public Stopwatch Clock = new Stopwatch();
		/// <summary>
		/// Runs the startup chain and the later download and install steps.
		/// </summary>
		public Worker Worker;

		/// <summary>
		/// One WebClient serves every download. Handlers are attached for each download, and the
		/// client and patch completion handlers detach them again.
		/// </summary>
		public WebClient WebClient;
		public System.Timers.Timer PingTimer;

		public bool WorldOnline;
		public bool LogonOnline;
		/// <summary>
		/// Set while a full client download runs so that a second click returns early;
		/// InstallClient or a failed download clears it.
		/// </summary>
		public bool Downloading;

		public MainWindow()
		{
		    InitializeComponent();

		    // Set before any task runs because Network and the update code report status through
		    // Settings.MainWindow.
		    Settings.MainWindow = this;

            // Relies on ClientPath from App_Startup to place the log file.
            ExceptionManager.Init();

			//Buttons
			SetButtons();

			//WebClient
			WebClient = new WebClient();

			//Background Threads
			Worker = new Worker();
			// Queued in this order because later tasks read the versions and Settings.Connected
			// that the earlier ones set. PerformNextTask with null arguments starts the chain.
			Worker.EnqueueTask(LoadSettings);
            Worker.EnqueueTask(InitPing);
			Worker.EnqueueTask(CheckForLauncherUpdates);
			Worker.EnqueueTask(CheckForClientUpdates);
			Worker.EnqueueTask(LoadPosts);
			Worker.PerformNextTask(null, null);

		}


        #region Client Updating

        /// <summary>
        /// Reads the remote versions, then the local ones. Without remote data it offers Play;
        /// without a local Version.xml it offers Download. Either early return still lets the
        /// remaining queued tasks run.
        /// </summary>
        private void LoadSettings(object sender, DoWorkEventArgs e)
		{
            if(!Settings.GetRemotes())
            {
                SetButtons(ButtonType.Play);
                return;
            }
            
            if (!Settings.GetLocals())
            {
                SetButtons(ButtonType.Download);
                return;
            }
		}

		/// <summary>
		/// An older local launcher starts the launcher download at once as its own worker, while
		/// the rest of the startup queue keeps going.
		/// </summary>
		private void CheckForLauncherUpdates(object sender, DoWorkEventArgs e)
		{
            if(!Settings.Connected) return;

            if (Settings.LauncherVersion < Settings.LatestLauncherVersion)
            {
                UpdateLabels(statuslbl, "Launcher update available, updating...");
                Worker.EnqueueTask(DownloadLauncher, true);
            }
		}

		/// <summary>
		/// Any version difference, older or newer, triggers a patch download for an installed
		/// client. Without the executable, only Download is offered.
		/// </summary>
		private void CheckForClientUpdates(object sender, DoWorkEventArgs e)
		{
            if(!Settings.Connected) return;

            // Called with no label, so it only refreshes the two version labels.
            UpdateLabels();

            if (File.Exists(Settings.ClientPath + "\\Conquer.exe"))
            {
                if (Settings.LatestClientVersion != Settings.ClientVersion)
                {
                    Worker.EnqueueTask(DownloadUpdate, true);
                }
                else
                    SetButtons(ButtonType.Play);

            }
            else
            {
                SetButtons(ButtonType.Download);
            }
        }

		/// <summary>
		/// Starts a full client download, run from the Download button as an immediate task. It
		/// returns at once if a download is already under way.
		/// </summary>
		private void DownloadClient(object sender = null, DoWorkEventArgs e = null)
		{
            try
            {             
                if (Downloading)
                    return;

                WebClient.Dispose();

                // Full clients go to Temp\Clients under the client folder, and InstallClient reads
                // Client.7z from this path.
                Settings.DownloadPath = Settings.ClientPath+ "Temp\\Clients\\";

                if (!Directory.Exists(Settings.DownloadPath))
                {
                    Directory.CreateDirectory(Settings.DownloadPath);
                }

                Downloading = true;
                // Hides every button and shows the progress bar for the length of the download.
                SetButtons(ButtonType.None, true);

                Clock.Start();
                WebClient.DownloadFileCompleted += DownloadClientOnComplete;
                WebClient.DownloadProgressChanged += DownloadClientOnProgress;
                // The download is asynchronous, so this worker finishes at once and
                // DownloadClientOnComplete continues the work.
                WebClient.DownloadFileAsync(new Uri(Settings.PublicClientAddress), Settings.DownloadPath + "Client.7z");

            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }

		/// <summary>
		/// Unpacks the full client over the client folder and then rereads both version sources. If
		/// the client is still older than the latest version, patching continues from there.
		/// </summary>
		private void InstallClient(object sender = null, DoWorkEventArgs e = null)
        {
            try
            {
                // Cleared first so that a new download can start even if decompression fails.
                Downloading = false;

                SetButtons();
                UpdateLabels(statuslbl, "Decompressing Game Client... This may take several minutes.");

                if (!Compression.Decompress(Settings.DownloadPath + "Client.7z", Settings.ClientPath))
                {
                    UpdateLabels(statuslbl, "ERROR: Decompressing client. Check log file for more information.");
                    return;
                }

                // Reread so that the Version.xml from the archive decides whether patches are
                // still needed.
                Settings.GetLocals();
                Settings.GetRemotes();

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
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }
		
        /// <summary>
        /// Removes the handlers first so that the next download on the shared WebClient does not
        /// also fire these.
        /// </summary>
        private void DownloadClientOnComplete(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                WebClient.DownloadFileCompleted -= DownloadClientOnComplete;
                WebClient.DownloadProgressChanged -= DownloadClientOnProgress;

                // On error the bare SetButtons call hides everything, and then the Download button
                // is shown again for a retry.
                if (e.Error != null)
                {
                    Clock.Reset();
                    Downloading = false;
                    ExceptionManager.LogException(e.Error);
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    SetButtons();
                    SetButtons(ButtonType.Download);
                    return;
                }

                Clock.Reset();
                WebClient.Dispose();
                // Installing runs as an immediate worker so that the WebClient callback returns
                // quickly.
                Worker.EnqueueTask(InstallClient, true);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }

		/// <summary>
		/// Each percent widens the bar by 5.75 units, so 100% gives a width of 575. The speed is
		/// bytes divided by 1024 and by elapsed seconds: 3,145,728 of 6,291,456 bytes after 10 s
		/// reads "(3 / 6)" at 307.20.
		/// </summary>
		private void DownloadClientOnProgress(object sender, DownloadProgressChangedEventArgs e)
		{
		    Dispatcher.Invoke(() =>
		    {
		        ProgressPercentage.Width = e.ProgressPercentage * 5.75;
		    });

			UpdateLabels(statuslbl,
				$"Downloading Game Client - ({Math.Round(e.BytesReceived / 1024.00 / 1024.00, 2)} / {Math.Round(e.TotalBytesToReceive / 1024.00 / 1024.00, 2)}) - {e.ProgressPercentage}% downloaded @ {(e.BytesReceived / 1024.00 / Clock.Elapsed.TotalSeconds).ToString("0.00")} Kbps");
		}

		/// <summary>
		/// Downloads exactly one patch, NextClientVersion from the remote XML, into Temp\Patches.
		/// InstallUpdate then comes back here until the latest version is reached. Nothing happens
		/// when the local version already equals NextClientVersion.
		/// </summary>
		private void DownloadUpdate(object sender = null, DoWorkEventArgs e = null)
		{
		    Settings.GetRemotes();

            if (Settings.ClientVersion == Settings.NextClientVersion) return;

		    // Running game processes are killed after a three-second notice, because the update
		    // cannot run while they are open.
		    var processes = Process.GetProcessesByName("Conquer");

            if (processes.Length != 0) {
                UpdateLabels(statuslbl, "Cannot update while Conquer is running, Closing all Conquer processes.");
                Thread.Sleep(3000);

                foreach (var proc in processes) proc.Kill();
            }

			Settings.DownloadPath = Settings.ClientPath + "\\Temp\\Patches\\";
            if (!Directory.Exists(Settings.DownloadPath))
            {
                Directory.CreateDirectory(Settings.DownloadPath);
            }

			SetButtons(ButtonType.None, true);

		    Clock.Start();

			WebClient.Dispose();

		    WebClient.DownloadFileCompleted += DownloadUpdateOnComplete;
			WebClient.DownloadProgressChanged += DownloadUpdateOnProgress;
		    // The URL and the file name both end in the version number: NextClientVersion 12
		    // fetches the patch base plus "12.7z" and saves it as Temp\Patches\12.7z.
		    WebClient.DownloadFileAsync(new Uri($"{Settings.PublicPatchAddress}{Settings.NextClientVersion}.7z"), $"{Settings.DownloadPath}{Settings.NextClientVersion}.7z");
		}

		/// <summary>
		/// Unpacks the patch and then sets ClientVersion to NextClientVersion in memory, without
		/// rereading Version.xml. For example, version 10 with latest 12 installs one patch,
		/// records 11, and starts another download.
		/// </summary>
		private void InstallUpdate(object sender = null, DoWorkEventArgs e = null)
		{		
			UpdateLabels(statuslbl, "Applying Client Update...");

			if (!Compression.Decompress($"{Settings.DownloadPath}{Settings.NextClientVersion}.7z", Settings.ClientPath))
			{
				UpdateLabels(statuslbl, "ERROR: Applying update failed. Check log file for more information.");
				return;
			}

			Settings.ClientVersion = Settings.NextClientVersion;

			UpdateLabels(statuslbl, "Applying Client Update...Done!");

			if (Settings.ClientVersion < Settings.LatestClientVersion)
			{
				Worker.EnqueueTask(DownloadUpdate, true);
				return;
			}


			UpdateLabels(statuslbl, "Success! - Ready to play!");
			SetButtons();
			SetButtons(ButtonType.Play);
		}

		/// <summary>
		/// Follows the same pattern as the client download. On error it offers the Update button
		/// for a retry and leaves Downloading untouched.
		/// </summary>
		private void DownloadUpdateOnComplete(object sender, AsyncCompletedEventArgs e)
		{
            try
            {
                WebClient.DownloadFileCompleted -= DownloadUpdateOnComplete;
                WebClient.DownloadProgressChanged -= DownloadUpdateOnProgress;

                if (e.Error != null)
                {
                    Clock.Reset();
                    ExceptionManager.LogException(e.Error);
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    SetButtons();
                    SetButtons(ButtonType.Update);
                    return;
                }

                Clock.Reset();
                WebClient.Dispose();
                Worker.EnqueueTask(InstallUpdate, true);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
		}

		private void DownloadUpdateOnProgress(object sender, DownloadProgressChangedEventArgs e)
		{
		    Dispatcher.Invoke(() =>
		    {
		        ProgressPercentage.Width = e.ProgressPercentage * 5.75;
		    });
            // Names the patch as ClientVersion + 1, not NextClientVersion.
            UpdateLabels(statuslbl, $"Downloading Client Update {Settings.ClientVersion + 1} - ({Math.Round(e.BytesReceived / 1024.00 / 1024.00, 2)} / {Math.Round(e.TotalBytesToReceive / 1024.00 / 1024.00, 2)}) - {e.ProgressPercentage}% downloaded @ {(e.BytesReceived / 1024.00 / Clock.Elapsed.TotalSeconds).ToString("0.00")} Kbps");
		}

        #endregion

        #region Launcher Updating

        /// <summary>
        /// Fetches the launcher archive named after NextLauncherVersion into
        /// Temp\Launchers\Launcher.7z. It returns early when the local launcher already has that
        /// version.
        /// </summary>
        private void DownloadLauncher(object sender = null, DoWorkEventArgs e = null)
		{
		    try
		    {
                Settings.GetRemotes();

                if (Settings.LauncherVersion == Settings.NextLauncherVersion) return;

                Settings.DownloadPath = Settings.ClientPath + "Temp\\Launchers\\";
                if (!Directory.Exists(Settings.DownloadPath))
                {
                    Directory.CreateDirectory(Settings.DownloadPath);
                }

                SetButtons(ButtonType.None, true);

                Clock.Start();
                WebClient.Dispose();
                WebClient.DownloadFileCompleted += DownloadLauncherOnComplete;
                WebClient.DownloadProgressChanged += DownloadLauncherOnProgress;
                WebClient.DownloadFileAsync(new Uri($"{Settings.PublicLauncherAddress}{Settings.NextLauncherVersion}.7z"), Settings.DownloadPath + "Launcher.7z");
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);

                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }

		/// <summary>
		/// Starts Updater.exe from the client folder when it exists. The launcher does not unpack
		/// the archive itself.
		/// </summary>
		private void InstallLauncher(object sender = null, DoWorkEventArgs e = null)
        {
            try
            {
                UpdateLabels(statuslbl, "Launcher update downloaded, Running updater...");

                if (File.Exists(Settings.ClientPath + "\\Updater.exe"))
                {
                    var updater = new Process
                    {
                        StartInfo =
                        {
                            FileName = Settings.ClientPath + "\\Updater.exe",
                            WorkingDirectory =
                                Path.GetDirectoryName(Settings.ClientPath + "\\Updater.exe")
                        }
                    };

                    updater.Start();
                }

                // Exits even without an updater, so the launcher closes after every completed
                // launcher download.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }
		
		/// <summary>
		/// On success it drops the remaining startup tasks because InstallLauncher ends the
		/// process. On error it only shows the message, and the buttons stay hidden.
		/// </summary>
		private void DownloadLauncherOnComplete(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Clock.Reset();
                    ExceptionManager.LogException(e.Error);
                    UpdateLabels(statuslbl, "ERROR: " + e.Error.Message);
                    return;
                }

                Clock.Reset();
                WebClient.Dispose();
                Worker.Tasks.Clear();
                Worker.EnqueueTask(InstallLauncher, true);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);

                UpdateLabels(statuslbl, "ERROR: " + ex.Message);
            }
        }

		private void DownloadLauncherOnProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressPercentage.Width = e.ProgressPercentage * 5.75;
            });
            UpdateLabels(statuslbl, $"Downloading Launcher Update {Settings.LauncherVersion + 1} - ({Math.Round(e.BytesReceived / 1024.00 / 1024.00, 2)} / {Math.Round(e.TotalBytesToReceive / 1024.00 / 1024.00, 2)}) - {e.ProgressPercentage}% downloaded @ {(e.BytesReceived / 1024.00 / Clock.Elapsed.TotalSeconds).ToString("0.00")} Kbps");
        }

        #endregion

        #region UI

        /// <summary>
        /// First deletes Defender.dll and libmysql.dll from the working directory if they are
        /// there. With bypass false it rereads the versions and patches instead of launching when
        /// the client is behind. With bypass true it starts the executable from the working
        /// directory directly. Unless Presist is on, the launcher exits after starting the game.
        /// </summary>
        private void Play(bool bypass = false)
        {
            try
            {
                var d = new DirectoryInfo(Directory.GetCurrentDirectory());
                var files = (from x in d.GetFiles("*.*") where x.Name == "Defender.dll" || x.Name == "libmysql.dll" select x).ToArray();
                foreach (var i in files)
                {
                    var path = d.FullName + "\\" + i.Name;
                    if (!File.Exists(path)) continue;
                    // The attributes are reset first so that read-only files can be deleted.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }

                if (!bypass)
                {
                    Settings.GetLocals();
                    Settings.GetRemotes();

                    // Only an older local version blocks the launch here, while
                    // CheckForClientUpdates patches on any difference.
                    if (Settings.ClientVersion < Settings.LatestClientVersion)
                    {
                        Worker.EnqueueTask(DownloadUpdate, true);
                    }
                    else
                    {
                        SetButtons(ButtonType.Play);
                        if (File.Exists(Settings.ClientPath + "\\Conquer.exe"))
                        {
                            var game = new Process
                            {
                                StartInfo =
                                {
                                    FileName = Settings.ClientPath + "\\Conquer.exe",
                                    Arguments = "blacknull",
                                    WorkingDirectory =
                                        Path.GetDirectoryName(Settings.ClientPath + "\\Conquer.exe")
                                }
                            };
                            game.Start();

                            if (!Settings.Presist)
                                Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    SetButtons(ButtonType.Play);

                    if (File.Exists(Environment.CurrentDirectory + "\\Conquer.exe"))
                    {
                        var game = new Process
                        {
                            StartInfo =
                            {
                                FileName = Environment.CurrentDirectory + "\\Conquer.exe",
                                Arguments = "blacknull",
                                WorkingDirectory =
                                    Path.GetDirectoryName(Environment.CurrentDirectory + "\\Conquer.exe")
                            }
                        };
                        game.Start();

                        if (!Settings.Presist)
                            Environment.Exit(0);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e);
            }
        }
        /// <summary>
        /// Pings once at once, then every 30 seconds. The timer raises Ping on thread-pool threads,
        /// so the UI updates inside it go through the Dispatcher.
        /// </summary>
        private void InitPing(object sender, DoWorkEventArgs e)
        {

            PingTimer = new System.Timers.Timer();
            PingTimer.Elapsed += Ping;
            PingTimer.Interval = 30000;
            PingTimer.Start();
            Ping(null,null);
        }    
        /// <summary>
        /// An async void method has no caller to catch its exceptions, so it handles them in its
        /// own catch block.
        /// </summary>
        private async void Ping(object sender, ElapsedEventArgs e)
        {
            try
            {
                if(!Settings.Connected) return;

                var hostEntry = Dns.GetHostEntry("ruin.game-server.example");
                // First throws when the host has no IPv4 address, and the catch then sets the
                // labels to N/A.
                var ip = hostEntry.AddressList.First(addr => addr.AddressFamily == AddressFamily.InterNetwork);

                PingReply r;
                using (var p = new System.Net.NetworkInformation.Ping())
                {
                    r = await p.SendPingAsync(ip);
                }

                Dispatcher.Invoke(() =>
                {
                    PingLabel2.Content = r.RoundtripTime;
                    StatusOnline.Content = "Online";
                    StatusOnline.Foreground = new SolidColorBrush(Colors.Green);
                    StatusOnline_Copy.Content = "Online";
                    StatusOnline_Copy.Foreground = new SolidColorBrush(Colors.Green);
                });               
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);

                UpdateLabels(PingLabel2, "N/A");
                UpdateLabels(StatusLabel, "N/A");
            }
        }
        /// <summary>
        /// Shows the news side of the news/notes toggle, then fills Posts and Notes.
        /// </summary>
        private void LoadPosts(object sender, DoWorkEventArgs e)
        {

            SetButtons(ButtonType.News);

            Settings.GetNews();
            Settings.GetNotes();

        }

        #endregion

        #region Button Code

        /// <summary>
        /// Can be called from any thread, because the work runs through Dispatcher.Invoke, which
        /// blocks the caller until the UI thread has run it. Every call also refreshes both version
        /// labels, and null content becomes an empty string.
        /// </summary>
        public void UpdateLabels(Label label = null, string content = "")
        {
            Dispatcher.Invoke(() =>
            {
                if (label != null)
                    label.Content = content ?? "";

                ClientVersionlbl.Content = $"Client Version: {Settings.ClientVersion} / {Settings.LatestClientVersion}";
                LauncherVersionlbl.Content = $"Launcher Version: {Settings.LauncherVersion} / {Settings.LatestLauncherVersion}";
            });
        }

        /// <summary>
        /// None hides the action buttons, the progress bar and the Play extras. Other values only
        /// reveal their own controls, so callers make a bare call first when switching. With
        /// progress true the bar is shown and reset to width 5.
        /// </summary>
        private void SetButtons(ButtonType buttonType = ButtonType.None, bool progress = false)
        {
            Dispatcher.Invoke(() =>
            {
                switch (buttonType)
                {
                    case ButtonType.None:
                        {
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
                        }
                    case ButtonType.Download:
                        {
                            DownloadButtonNormal.Visibility = Visibility.Visible;
                            break;
                        }
                    case ButtonType.Install:
                        {
                            InstallButtonNormal.Visibility = Visibility.Visible;
                            break;
                        }
                    case ButtonType.Update:
                        {
                            UpdateButtonNormal.Visibility = Visibility.Visible;
                            break;
                        }
                    case ButtonType.News:
                        {
                            NavLeftHover.Visibility = Visibility.Visible;
                            NavLeftNormal.Visibility = Visibility.Hidden;
                            NavRightHover.Visibility = Visibility.Hidden;
                            NavRightNormal.Visibility = Visibility.Visible;
                            break;
                        }
                    case ButtonType.Notes:
                        {
                            NavLeftHover.Visibility = Visibility.Hidden;
                            NavLeftNormal.Visibility = Visibility.Visible;
                            NavRightHover.Visibility = Visibility.Visible;
                            NavRightNormal.Visibility = Visibility.Hidden;
                            break;
                        }
                    case ButtonType.Play:
                        {
                            PlayButtonNormal.Visibility = Visibility.Visible;
                            SettingsCog.Visibility = Visibility.Visible;
                            Presist.Visibility = Visibility.Visible;
                            break;
                        }
                }

                if(progress)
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
        
        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held down, so the state is checked first.
            if (Mouse.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// Each button is two overlaid images. Entering the normal image swaps in the hover image,
        /// whose MouseLeave and click handlers then take over.
        /// </summary>
        private void InstallButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            InstallButtonNormal.Visibility = Visibility.Hidden;
            InstallButtonHover.Visibility = Visibility.Visible;
        }

        private void InstallButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            InstallButtonHover.Visibility = Visibility.Hidden;
            InstallButtonNormal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Calls InstallClient directly on the UI thread, which unpacks whatever Client.7z
        /// Settings.DownloadPath points to.
        /// </summary>
        private void InstallButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InstallClient();
        }

        private void DownloadButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            DownloadButtonNormal.Visibility = Visibility.Hidden;
            DownloadButtonHover.Visibility = Visibility.Visible;
        }

        private void DownloadButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            DownloadButtonHover.Visibility = Visibility.Hidden;
            DownloadButtonNormal.Visibility = Visibility.Visible;
        }

        private void DownloadButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs as an immediate worker so the download starts without waiting for the startup
            // queue.
            Worker.EnqueueTask(DownloadClient, true);
        }

        private void UpdateButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateButtonNormal.Visibility = Visibility.Hidden;
            UpdateButtonHover.Visibility = Visibility.Visible;
        }

        private void UpdateButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateButtonHover.Visibility = Visibility.Hidden;
            UpdateButtonNormal.Visibility = Visibility.Visible;
        }

        private void UpdateButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Worker.EnqueueTask(DownloadUpdate, true);
        }

        private void PlayButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayButtonNormal.Visibility = Visibility.Hidden;
            PlayButtonHover.Visibility = Visibility.Visible;
        }

        private void PlayButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            PlayButtonHover.Visibility = Visibility.Hidden;
            PlayButtonNormal.Visibility = Visibility.Visible;
        }

        private void PlayButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Offline mode launches directly and skips the version checks.
            if (Settings.Connected)
                Play(false);
            else
                Play(true);
        }

        private void MinimizeButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            MinimizeButtonNormal.Visibility = Visibility.Hidden;
            MinimizeButtonHover.Visibility = Visibility.Visible;
        }

        private void MinimizeButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            MinimizeButtonHover.Visibility = Visibility.Hidden;
            MinimizeButtonNormal.Visibility = Visibility.Visible;
        }

        private void MinimizeButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Minimize();
        }

        private void CloseButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseButtonNormal.Visibility = Visibility.Hidden;
            CloseButtonHover.Visibility = Visibility.Visible;
        }

        private void CloseButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseButtonHover.Visibility = Visibility.Hidden;
            CloseButtonNormal.Visibility = Visibility.Visible;
        }

        private void CloseButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void NextPostButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            NextPostButtonNormal.Visibility = Visibility.Hidden;
            NextPostButtonHover.Visibility = Visibility.Visible;
        }

        private void NextPostButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            NextPostButtonHover.Visibility = Visibility.Hidden;
            NextPostButtonNormal.Visibility = Visibility.Visible;
        }

        private void NextPostButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NextPost();
        }

        private void PrevPostButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            PrevPostButtonNormal.Visibility = Visibility.Hidden;
            PrevPostButtonHover.Visibility = Visibility.Visible;
        }

        private void PrevPostButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
            PrevPostButtonHover.Visibility = Visibility.Hidden;
            PrevPostButtonNormal.Visibility = Visibility.Visible;
        }

        private void PrevPostButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PrevPost();
        }

        private void RegisterButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void RegisterButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void RegisterButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.game-server.example/");
        }

        private void SettingsCog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(Environment.CurrentDirectory + "/ConfigurationManager.exe");
        }

        private void SettingsCog_MouseEnter(object sender, MouseEventArgs e)
        {
            // Enter adds 1 and leave subtracts 1, so the opacity is back at its starting value
            // after each hover.
            SettingsCog.Opacity += 1.0;
        }

        private void SettingsCog_MouseLeave(object sender, MouseEventArgs e)
        {
            SettingsCog.Opacity -= 1.0;
        }

        /// <summary>
        /// The toggle shifts opacity by 1 on top of the hover shift. Starting from 0.5, hover gives
        /// 1.5, switching on gives 2.5 and leaving gives 1.5, so the on state stays fully opaque.
        /// </summary>
        private void Presist_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Settings.Presist)
            {
                Settings.Presist = false;
                Presist.Opacity -= 1.0;
            }
            else
            {
                Settings.Presist = true;
                Presist.Opacity += 1.0;
            }

        }

        private void Presist_MouseEnter(object sender, MouseEventArgs e)
        {
            Presist.Opacity += 1.0;
        }

        private void Presist_MouseLeave(object sender, MouseEventArgs e)
        {
            Presist.Opacity -= 1.0;
        }

        private void NewsButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void NewsButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void NewsButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void PatchButtonNormal_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void PatchButtonHover_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void PatchButtonHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NavLeftNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            NavLeftNormal.Visibility = Visibility.Hidden;
            NavLeftHover.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The arrows work as a news/notes toggle, and the left hover image stays shown while news
        /// is active. Leaving it restores the normal image only when the notes side is active.
        /// </summary>
        private void NavLeftHover_MouseLeave(object sender, MouseEventArgs e)
        {
            if (NavRightHover.Visibility != Visibility.Visible) return;

            NavLeftHover.Visibility = Visibility.Hidden;
            NavLeftNormal.Visibility = Visibility.Visible;
        }

        private void NavLeftHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NavRightHover.Visibility != Visibility.Visible) return;

            SetButtons(ButtonType.News);
            NewsBox.Visibility = Visibility.Visible;
            NotesBox.Visibility = Visibility.Hidden;
        }

        private void NavRightNormal_MouseEnter(object sender, MouseEventArgs e)
        {
            NavRightNormal.Visibility = Visibility.Hidden;
            NavRightHover.Visibility = Visibility.Visible;
        }

        private void NavRightHover_MouseLeave(object sender, MouseEventArgs e)
        {
            if (NavLeftHover.Visibility != Visibility.Visible) return;

            NavRightHover.Visibility = Visibility.Hidden;
            NavRightNormal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches to notes only from the news state, which is marked by the left hover image
        /// being shown.
        /// </summary>
        private void NavRightHover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NavLeftHover.Visibility != Visibility.Visible) return;

            SetButtons(ButtonType.Notes);
            NotesBox.Visibility = Visibility.Visible;
            NewsBox.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
