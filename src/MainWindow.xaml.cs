/*
 * Keeps a local game install in step with a patch server, then lets the user start it. After the
 * window renders, CheckForUpdates compares the contents of Version.txt with the server's version
 * text. It then either marks the launcher ready or calls InstallGameFiles, which starts an
 * asynchronous zip download. One of two completion callbacks then extracts the zip over the
 * install folder and records the new version. The Status property is the shared state: its setter
 * updates the label and play image, and the play, exit and hover handlers all act on its current
 * value.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;

namespace GameLauncher
{
    public partial class MainWindow : Window
    { 
        /// <summary>
        /// Every path below is built from the process's working directory in the constructor, so
        /// the launcher must be started from the game folder.
        /// </summary>
        private string rootPath;
        private string versionFile;
        private string gameZip;
        private string gameExe;

        /// <summary>
        /// Backing field for Status; the four statuses handled in the setter are the only ones that
        /// change the UI.
        /// </summary>
        private LauncherStatus _status;
        internal LauncherStatus Status
        {
            get { return _status; }
            // Only the ready case swaps the play image to the enabled graphic. The other cases
            // change just the label, so the disabled image set in the constructor stays until an
            // update finishes.
            set
            {
                _status = value;
                switch (_status)
                {
                    case LauncherStatus.ready:
                        lblStat.Content = "Update Completed!";
                        imgPlay.Source = new BitmapImage(new Uri("playbutton_enabled.png", UriKind.Relative));
                        break;
                    case LauncherStatus.failed:
                        lblStat.Content = "Update Failed, Retry";
                        break;
                    case LauncherStatus.downloadingGame:
                        lblStat.Content = "Downloading Game, Please Wait";
                        break;
                    case LauncherStatus.downloadingUpdate:
                        lblStat.Content = "Downloading Updates, Please Wait";
                        break;
                }
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            btnExit.Click += new RoutedEventHandler(btnExit_Click);
            imgPlay.MouseDown += new MouseButtonEventHandler(imgPlay_Click);
            imgPlay.MouseEnter += new MouseEventHandler(imgPlay_MouseEnter);
            imgPlay.MouseLeave += new MouseEventHandler(imgPlay_MouseLeave);
            // The play image starts disabled and stays that way until Status becomes ready.
            imgPlay.Source = new BitmapImage(new Uri("playbutton_disabled.png", UriKind.Relative));

            rootPath = Directory.GetCurrentDirectory();
            versionFile = System.IO.Path.Combine(rootPath, "Version.txt");
            gameZip = System.IO.Path.Combine(rootPath, "update.zip");
            gameExe = System.IO.Path.Combine(rootPath, "game.bin");
            // The embedded browser is pointed at the server page only once the control has loaded.
            wbBrows.Loaded += (object d, RoutedEventArgs e) =>
            {
                wbBrows.Source = new Uri("https://game-portal.example/patch/launcher.php");
            };
        }

        /// <summary>
        /// Called from Window_ContentRendered, and again from FirstGameCompletedCallback after a
        /// full install. On that second call the freshly written version file exists, so a newer
        /// patch can follow straight away.
        /// </summary>
        private void CheckForUpdates()
        {
            if (File.Exists(versionFile))
            {
                Version localVersion = new Version(File.ReadAllText(versionFile));
                try
                {
                    WebClient webClient = new WebClient();
                    Version onlineVersion = new Version(webClient.DownloadString("https://game-portal.example/patch/version.txt"));

                    // A difference starts an update download; otherwise the progress bar is filled
                    // and the launcher becomes ready without downloading anything.
                    if (onlineVersion.IsDifferentThan(localVersion))
                    {
                        InstallGameFiles(true, onlineVersion);
                    }
                    else
                    {
                        prg.Value = 100;
                        Status = LauncherStatus.ready;
                    }
                }
                catch(Exception ex)
                {
                    Status = LauncherStatus.failed;
                    MessageBox.Show("Unable to check updates.\nReason: " + ex.Message, "Update Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                // With no version file, the game is treated as not installed and a full download
                // begins.
                InstallGameFiles(false, Version.zero);
            }
        }

        /// <summary>
        /// In both branches the version and download URL are fetched from the server before the
        /// download starts. The fetched version travels to the completion callback as the
        /// download's user state. Only these synchronous setup calls are covered by the catch
        /// block; failures during the asynchronous download reach the callbacks through e.Error
        /// instead.
        /// </summary>
        private void InstallGameFiles(bool _isUpdate, Version _onlineVersion)
        {
            try
            {
                WebClient webClient = new WebClient();
                string downloadUrl;

                if (_isUpdate)
                {
                    Status = LauncherStatus.downloadingUpdate;
                    _onlineVersion = new Version(webClient.DownloadString("https://game-portal.example/patch/version.txt"));
                    downloadUrl = webClient.DownloadString("https://game-portal.example/patch/url.txt");
                    // Each progress event writes the percentage into the bar, so it shows the
                    // download's progress.
                    webClient.DownloadProgressChanged += ((object s, DownloadProgressChangedEventArgs e) =>
                    {
                        prg.Value = e.ProgressPercentage;
                    });
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadGameCompletedCallback);
                    // Both branches write to the same update.zip path, which the callbacks extract
                    // and then delete.
                    webClient.DownloadFileAsync(new Uri(downloadUrl), gameZip, _onlineVersion);
                }
                else
                {
                    Status = LauncherStatus.downloadingGame;
                    // A full install reads different version and URL files on the server from the
                    // ones an update uses.
                    _onlineVersion = new Version(webClient.DownloadString("https://game-portal.example/patch/gameversion.txt"));
                    downloadUrl = webClient.DownloadString("https://game-portal.example/patch/gameurl.txt");
                    webClient.DownloadProgressChanged += ((object s, DownloadProgressChangedEventArgs e) =>
                    {
                        prg.Value = e.ProgressPercentage;
                    });
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(FirstGameCompletedCallback);
                    webClient.DownloadFileAsync(new Uri(downloadUrl), gameZip, _onlineVersion);
                }
            }
            catch(Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show("Could not install updates.\nReason: " + ex.Message, "Update Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Completion handler for a full install. Rethrowing e.Error routes download failures into
        /// the same catch block as extraction errors. The version file is written only after
        /// extraction succeeds, so a failed install leaves no version file and the next start tries
        /// the full download again.
        /// </summary>
        private void FirstGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                string onlineVersion = ((Version)e.UserState).ToString();
                // The true argument overwrites existing files, which lets a later archive replace
                // earlier contents.
                ZipFile.ExtractToDirectory(gameZip, rootPath, true);
                File.Delete(gameZip);
                File.WriteAllText(versionFile, onlineVersion);
                // Rechecks so that any patch newer than the base install is applied before Status
                // becomes ready.
                CheckForUpdates();
            }
            catch(Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show("Unable to download updates.\nReason: " + ex.Message, "Update Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Completion handler for an update. It follows the same extract, delete and record steps
        /// as the full-install handler, but sets Status to ready directly instead of rechecking.
        /// </summary>
        private void DownloadGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                string onlineVersion = ((Version)e.UserState).ToString();
                ZipFile.ExtractToDirectory(gameZip, rootPath, true);
                File.Delete(gameZip);
                File.WriteAllText(versionFile, onlineVersion);
                Status = LauncherStatus.ready;
            }
            catch(Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show("Unable to download updates.\nReason: " + ex.Message, "Update Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The update check is skipped while a game process is running, because extraction
        /// overwrites the game's files.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (Process.GetProcessesByName("game.bin").Any())
            {
                MessageBox.Show("The game is already running.\nYou cannot patch the game while running.\nClose the game and restart the Launcher.", "Game Already Running", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// Clicks do nothing unless Status is ready. In the ready state, each outcome ends the
        /// launcher: it starts the game, reports missing files, or reports that the game is already
        /// running.
        /// </summary>
        private void imgPlay_Click(object sender, RoutedEventArgs e)
        {
            bool isRunning = false;

            if (Status == LauncherStatus.ready)
            {
                isRunning = Process.GetProcessesByName("game.bin").Any();
            }

            if(Status == LauncherStatus.ready && !isRunning)
            {
                if (File.Exists(gameExe))
                {
                    // The game is started by file name with a fixed argument, and the launcher
                    // then exits.
                    Process.Start("game.bin", "EasyFun");
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show("The game client is corrupted or there is missing files.\nReinstall the game to fix the issue.", "Game Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
            }
            else if(Status == LauncherStatus.ready && isRunning)
            {
                MessageBox.Show("The game is already running.", "Game Already Running", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Exiting without a prompt is allowed only in the ready state; in every other state the
        /// user must confirm, because an interrupted patch can leave files half-extracted.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if(Status == LauncherStatus.ready)
            {
                Environment.Exit(0);
            }
            else
            {
                var dialogResult = MessageBox.Show("Closing the launcher during a patch might corrupt the game client.\nDo you want to close the Game Launcher?","Exit Confirmation", MessageBoxButton.YesNo);
                if(dialogResult == MessageBoxResult.Yes)
                {
                    Environment.Exit(0);
                }
            }
        }

        private void imgRegister_Click(object sender, RoutedEventArgs e)
        {
            // Passes the registration page to explorer, which opens it outside the launcher.
            Process.Start("explorer", "https://game-portal.example/register.php");
        }

        /// <summary>
        /// Lets the window be dragged from any point while the left button is held.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Hover images are swapped only when ready, so the disabled image is not replaced during
        /// patching.
        /// </summary>
        private void imgPlay_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Status == LauncherStatus.ready)
            {
                imgPlay.Source = new BitmapImage(new Uri("playbutton_enabled_hover.png", UriKind.Relative));
            }
        }

        private void imgPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Status == LauncherStatus.ready)
            {
                imgPlay.Source = new BitmapImage(new Uri("playbutton_enabled.png", UriKind.Relative));
            }
        }
    }
}
