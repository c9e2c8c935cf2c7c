/*
 * Shows download progress for the update package and handles what follows its completion. A single
 * instance is created on first use of Self and hooks the shared App.UpdateClient events.
 * BeginDownloadFile clears the Temp folder and fetches the package under a temporary name. The
 * completion handler renames it to Temp\Temp.zip and, depending on App.updatePattern, opens
 * InstallUpdate, closes, or leaves the package for App to install at a later start. Failures show
 * a retry panel or, in ShowInformation mode, close the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Update.Relation;
using System.IO;
using System.Net;

namespace Update
{
    public partial class DownloadUpdate : Window
    {
        private static DownloadUpdate self=null;
        /// <summary>
        /// Created lazily; App first touches it only after detaching its own completion handler, so
        /// the two handlers never both see the zip download.
        /// </summary>
        public static DownloadUpdate Self {
            get {
                if (self == null) {
                    self = new DownloadUpdate();
                }
                return self;
            }
        }
        /// <summary>
        /// The native window handle exists only from this point, so the style change happens here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            if (App.updatePattern != UpdatePattern.ShowInformation)
                WindowWrapper.WindowMenuSetting.HideIcon(this);
            base.OnSourceInitialized(e);
        }
        readonly string TempFolder = Environment.CurrentDirectory + "\\Temp";
        public DownloadUpdate()
        {
            InitializeComponent();
            App.UpdateClient.DownloadFileCompleted += UpdateClient_DownloadFileCompleted;
            App.UpdateClient.DownloadProgressChanged += UpdateClient_DownloadProgressChanged;
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            btnClose.Click += new RoutedEventHandler(btnClose_Click);
            btnRetry.Click += new RoutedEventHandler(btnRetry_Click);
            Closing += new System.ComponentModel.CancelEventHandler(DownloadUpdate_Closing);
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            DownloadProgress.Value = 0;
            FailedGrid.Visibility = Visibility.Collapsed;
            BeginDownloadFile();
        }

        /// <summary>
        /// Closing for any reason cancels a download still running; that cancel then arrives in the
        /// completion handler.
        /// </summary>
        void DownloadUpdate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App.UpdateClient.CancelAsync();
            e.Cancel = false;
        }

        void UpdateClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgress.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// UserState carries the temp file path passed in BeginDownloadFile.
        /// </summary>
        void UpdateClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // On cancel the handlers are detached and the client disposed, so this instance
                // cannot download again.
                App.UpdateClient.DownloadFileCompleted -= UpdateClient_DownloadFileCompleted;
                App.UpdateClient.DownloadProgressChanged -= UpdateClient_DownloadProgressChanged;
                if (Directory.Exists(TempFolder))
                    Directory.Delete(TempFolder, true);
                App.UpdateClient.Dispose();
                Close();
            }
            else
            {
                if (e.Error != null)
                {
                    if (App.updatePattern == UpdatePattern.ShowInformation)
                    {
                        if (Directory.Exists(TempFolder))
                            Directory.Delete(TempFolder, true);
                        App.UpdateClient.Dispose();
                        Close();
                        return;
                    }
                    // The partial file is removed and the retry panel shown; Retry starts a fresh
                    // download.
                    File.Delete(e.UserState.ToString());
                    FailedGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    // Example: ...\Temp\Temp.zip.UpdateDownload loses its 15-character suffix and
                    // becomes ...\Temp\Temp.zip.
                    string target = RemoveTempDownloadFileExtension(e.UserState.ToString());
                    if (File.Exists(target))
                        File.Delete(target);
                    File.Move(e.UserState.ToString(), target);
                    InstallUpdate install = null;
                    switch (App.updatePattern)
                    {
                        // Manual patterns leave the zip in Temp; App.InstallUpdate applies it at
                        // the next start.
                        case UpdatePattern.ManualDownload:
                            break;
                        case UpdatePattern.ShowInformation:
                            Close();
                            break;
                        case UpdatePattern.DownloadBackgroup:
                            install = new InstallUpdate();
                            install.Topmost = true;
                            install.Show();
                            break;
                        case UpdatePattern.AutoCheckAndManualInstall:
                            break;
                        // These patterns stop the main program again before InstallUpdate runs,
                        // since the install waits until no such process remains.
                        case UpdatePattern.AutoCheckAndInstall:
                        case UpdatePattern.AllAuto:
                            App.KillMainProcess();
                            install = new InstallUpdate();
                            install.Topmost = true;
                            install.Show();
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            App.UpdateClient.CancelAsync();
            Close();
        }
        /// <summary>
        /// The result depends only on TempFolder and App.TempFileExtension, giving
        /// Temp\Temp.zip.UpdateDownload.
        /// </summary>
        string CreateTempDownloadFileName(string fileName)
        {
            return TempFolder + "\\Temp.zip" + App.TempFileExtension;
        }
        /// <summary>
        /// Expects the name to end with App.TempFileExtension; a shorter string makes Substring
        /// throw.
        /// </summary>
        string RemoveTempDownloadFileExtension(string tempDownloadFile)
        {
            return tempDownloadFile.Substring(0, tempDownloadFile.Length - App.TempFileExtension.Length);
        }
        public void BeginDownloadFile()
        {
            string FileName = "Temp.zip";
            string downloadAdress = App.LastedUpdateInfo.DownloadAdress;
            string localPath = CreateTempDownloadFileName(FileName);
            // Old Temp contents are removed so that only this package ends up in the folder that
            // is later unpacked.
            if (Directory.Exists(TempFolder))
                Directory.Delete(TempFolder, true);
            UpdateInfoGenerator.CreateDirectory(localPath);
            // The path is also passed as user state so the completion handler knows which file to
            // rename.
            App.UpdateClient.DownloadFileAsync(new Uri(downloadAdress), localPath, localPath);
        }
    }
}
