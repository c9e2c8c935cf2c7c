/*
 * Runs as a separate updater process that the main program starts with five arguments: current
 * version, main process name, update-info URL, update pattern and info file name. At startup it
 * first applies any update zip left in Temp by an earlier run. It then downloads the info file
 * through the shared UpdateClient under a temp name. Once that completes, CheckVersion compares
 * versions and, depending on the pattern, shows dialogs, kills the main program and hands the zip
 * download to DownloadUpdate. InstallUpdate unpacks Temp\Temp.zip over the working directory and
 * relaunches the main program, while the static fields hold the state the windows read and change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.IO;
using System.Net;
using System.Diagnostics;
using Update.Relation;
using System.ComponentModel;
using Ionic.Zip;

namespace Update
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static string ProcessName;
        /// <summary>
        /// Single WebClient shared with DownloadUpdate; it carries the info-file download first and
        /// the zip download afterwards, so handlers are attached and detached in turn.
        /// </summary>
        public static WebClient UpdateClient = new WebClient();
        /// <summary>
        /// Suffix used while a file downloads; the file only gets its final name once the download
        /// completes, e.g. Temp.zip.UpdateDownload becomes Temp.zip.
        /// </summary>
        public static readonly string TempFileExtension = ".UpdateDownload";
        static string localUpdateInfoFilePathTemp;
        static string updateInfoAddress;
        static string localUpdateInfoFilePath;
        /// <summary>
        /// Where a finished update package waits until InstallUpdate unpacks it, possibly in a
        /// later run of the updater.
        /// </summary>
        static string temDownloadZip = Environment.CurrentDirectory + "\\Temp\\Temp.zip";
        static string TempDownloadFolder = Environment.CurrentDirectory + "\\Temp";
        /// <summary>
        /// Parsed update info, set by CheckVersion or ExistTempFile and read by DownloadUpdate for
        /// the package address.
        /// </summary>
        public static UpdateInfo LastedUpdateInfo;
        static string currentVersion;
        string updateInfoFileName;
        /// <summary>
        /// Set from the fourth argument; CheckVersion may replace it, and DownloadUpdate reads it
        /// to decide what to show after a download.
        /// </summary>
        public static UpdatePattern updatePattern;

        protected override void OnStartup(StartupEventArgs e)
        {         
            //确认唯一运行性
            Process current = Process.GetCurrentProcess();
            // Any other process with this updater's name means an updater is already running, so
            // this one quits at once.
            Process[] p = Process.GetProcessesByName(current.ProcessName);
            for (int i = 0; i < p.Length; i++) {
                Process process = p[i];
                if (process.Id != current.Id)
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            //获取参数
            var cmdline = Environment.GetCommandLineArgs();
            if (cmdline.Length != 0)
            {
                // Index 0 is the executable path, so six entries means exactly five arguments; any
                // other count ends the updater.
                if (cmdline.Length == 6)
                {
                    currentVersion = cmdline[1];
                    ProcessName = cmdline[2];
                    updateInfoAddress = cmdline[3];
                    // Enum.Parse throws if the argument is neither an UpdatePattern member name
                    // nor a number.
                    updatePattern = (UpdatePattern)Enum.Parse(typeof(UpdatePattern), cmdline[4]);
                    updateInfoFileName = cmdline[5];
                    // Example: with file name info.xml the info file lives at <working
                    // dir>\Version\info.xml and is first downloaded to info.xml.UpdateDownload.
                    localUpdateInfoFilePath = Environment.CurrentDirectory + @"\Version\" +updateInfoFileName;
                    localUpdateInfoFilePathTemp = CreateTempDownloadFileName(localUpdateInfoFilePath);
                }
                else
                {
                    Application.Current.Shutdown();
                    return;                   
                }
            }
            else
            {
                Application.Current.Shutdown();
                return;
            }
            // A package from an earlier run is applied before new info is fetched; after
            // installing, currentVersion holds the installed version, so CheckVersion compares
            // against it.
            base.OnStartup(e);

            //先安装一次
            InstallUpdate();

            //创建文件目录
            UpdateInfoGenerator.CreateDirectory(localUpdateInfoFilePathTemp);

            //下载更新信息
            UpdateClient.DownloadFileCompleted += UpdateClient_DownloadFileCompleted;
            // Downloads to the temp name so a failed transfer leaves the existing local info file
            // in place.
            UpdateClient.DownloadFileAsync(new Uri(updateInfoAddress), localUpdateInfoFilePathTemp);
        }      

        void UpdateClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Detached first so the later zip download on the same client reaches only
            // DownloadUpdate's handler.
            UpdateClient.DownloadFileCompleted -= UpdateClient_DownloadFileCompleted;
            if (e.Cancelled)
            {
                File.Delete(localUpdateInfoFilePathTemp);
                Application.Current.Shutdown();
                return;
            }
            if (e.Error != null)
            {
                File.Delete(localUpdateInfoFilePathTemp);
                Application.Current.Shutdown();
                return;
            }
            // The old info file is removed because File.Move does not overwrite an existing
            // target.
            File.Delete(localUpdateInfoFilePath);
            File.Move(localUpdateInfoFilePathTemp, localUpdateInfoFilePath);
            CheckVersion();
        }
        string CreateTempDownloadFileName(string fileName)
        {
            return fileName + TempFileExtension;
        }

        /// <summary>
        /// Kills every process named ProcessName and waits for each to exit, so its files can be
        /// replaced.
        /// </summary>
        public static void KillMainProcess()
        {
            Process[] ps = Process.GetProcessesByName(ProcessName);
            foreach (var p in ps) {
                p.Kill();
                p.WaitForExit();
            }
        }
        void CheckVersion()
        {
            LastedUpdateInfo = UpdateInfoReader.SerializerRead(localUpdateInfoFilePath);
            // ManualDownload becomes a concrete pattern: a forced upgrade downloads in the
            // background without asking, otherwise the user is asked as in AllAuto.
            if (updatePattern == UpdatePattern.ManualDownload && LastedUpdateInfo != null)
            {
                if (LastedUpdateInfo.ForceUpgrade)
                    updatePattern = UpdatePattern.DownloadBackgroup;
                else
                    updatePattern = UpdatePattern.AllAuto;
            }
            // Unreadable info or an unchanged version ends the run; only AutoCheckAndInstall first
            // tells the user there is nothing new.
            if (LastedUpdateInfo == null)
            {
                if (updatePattern == UpdatePattern.AutoCheckAndInstall)
                {
                    NoUpdateWindow noUpdate = new NoUpdateWindow();
                    noUpdate.ShowDialog();
                }
                Application.Current.Shutdown();
            }
            else
            {
                // Plain string comparison: any difference, older or newer, counts as an update.
                if (LastedUpdateInfo.LastedAvailableVerssion == currentVersion)
                {
                    if (updatePattern == UpdatePattern.AutoCheckAndInstall)
                    {
                        NoUpdateWindow noUpdate = new NoUpdateWindow();
                        noUpdate.ShowDialog();
                        Application.Current.Shutdown();
                    }
                    else
                        Application.Current.Shutdown();
                }
                else
                {
                    if (updatePattern == UpdatePattern.AllAuto || updatePattern == UpdatePattern.AutoCheckAndInstall)
                    {
                        FoundUpdateWindow found = new FoundUpdateWindow();
                        // found.ShowDialog returns true only if the download button was pressed.
                        if (found.ShowDialog())
                        {
                            // The main program is stopped before the download window appears; the
                            // prompt is closed only after that window is shown.
                            KillMainProcess();
                            DownloadUpdate.Self.Show();
                            found.Close();
                            DownloadUpdate.Self.BeginDownloadFile();
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        // The background pattern kills the main program and shows progress; every
                        // other remaining pattern starts the download with the window created but
                        // not shown.
                        if (updatePattern == UpdatePattern.DownloadBackgroup)
                        {
                            KillMainProcess();
                            DownloadUpdate.Self.Show();
                        }
                            DownloadUpdate.Self.BeginDownloadFile();
                    }
                }
            }
        }
        /// <summary>
        /// 校验本地文件
        /// </summary>
        /// <returns></returns>
        static bool ExistTempFile()
        {
            // True only if the info file, a non-empty Temp folder and Temp.zip all exist and the
            // info names a version other than currentVersion; a Temp folder for the current
            // version is deleted.
            if (!File.Exists(localUpdateInfoFilePath))
            {
                return false;
            }
            if (!Directory.Exists(TempDownloadFolder))
            {
                return false;
            }
            if (Directory.EnumerateFiles(TempDownloadFolder).Count() == 0)
                return false;
            LastedUpdateInfo = UpdateInfoReader.SerializerRead(localUpdateInfoFilePath);
            if (LastedUpdateInfo != null)
            {
                if (LastedUpdateInfo.LastedAvailableVerssion == currentVersion)
                {
                    Directory.Delete(TempDownloadFolder, true);
                    return false;
                }
            }
            else
                return false;
            if (!File.Exists(temDownloadZip))
                return false;
            if (Path.GetExtension(temDownloadZip) != ".zip")
                return false;
            return true;
        }
        /// <summary>
        /// 更新
        /// </summary>
        public static void InstallUpdate()
        {
            // Nothing to do when no pending package passes ExistTempFile.
            if (!ExistTempFile())
                return;
            int i = 0;
            // Polls every 200 ms for the main program to exit; after 300 polls, about 60 seconds,
            // the updater shuts down without installing.
            while (true)
            {
                
                if (Process.GetProcessesByName(ProcessName).Length != 0)
                {
                    Thread.Sleep(200);
                    i++;
                    if (i == 300)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
                else
                    break;
            }
            try
            {
                // Unpacks into the Temp folder itself, overwriting files with the same names.
                using (ZipFile zipFile = new ZipFile(temDownloadZip))
                {
                    zipFile.ExtractAll(TempDownloadFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch
            {
                // A package that cannot be opened or extracted is discarded, and the main program
                // is relaunched unchanged.
                Directory.Delete(TempDownloadFolder, true);
                currentVersion = LastedUpdateInfo.LastedAvailableVerssion;
                Process.Start(Environment.CurrentDirectory + "\\" + ProcessName);
                return;
            }
            // The zip is removed before collecting files, so it is not moved into the application
            // folder.
            File.Delete(temDownloadZip);
            GetAllFolderPath(TempDownloadFolder);
            var allFile = GetAllFiles(FolderList);
            foreach (var res in allFile)
            {
                // Example: C:\App\Temp\lib\a.dll minus C:\App\Temp gives \lib\a.dll, so with
                // working directory C:\App the target is C:\App\lib\a.dll.
                string relativeFileName = res.Substring(TempDownloadFolder.Length, res.Length - TempDownloadFolder.Length);
                string targetFileName = Environment.CurrentDirectory + relativeFileName;
                // Existing files are deleted because File.Move does not overwrite; missing target
                // folders are created first.
                if (File.Exists(targetFileName))
                    File.Delete(targetFileName);
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(targetFileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFileName));
                }
                File.Move(res, targetFileName);
            }
            Directory.Delete(TempDownloadFolder, true);
            // Marks the new version as current, so the check later in this run finds no update.
            currentVersion = LastedUpdateInfo.LastedAvailableVerssion;

            // Relaunches the main program from the working directory, using ProcessName as its
            // file name.
            Process.Start(Environment.CurrentDirectory + "\\" + ProcessName);
        }

        static List<string> FolderList = new List<string>();
        /// <summary>
        /// Appends the folder and then all of its subfolders, depth first, to the static
        /// FolderList.
        /// </summary>
        static void GetAllFolderPath(string ResPath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(ResPath);
            FolderList.Add(ResPath);
            foreach (DirectoryInfo directory in dirInfo.EnumerateDirectories())
                GetAllFolderPath(directory.FullName);
        }
        /// <summary>
        /// Collects the files directly inside each listed folder; together with GetAllFolderPath
        /// this yields every file in the tree.
        /// </summary>
        static List<string> GetAllFiles(List<string> folderList)
        {
            List<string> FileList = new List<string>();
            foreach (var res in folderList)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(res);
                foreach (var filesInfo in dirInfo.EnumerateFiles())
                {
                    FileList.Add(filesInfo.FullName);
                }
            }
            return FileList;
        }
    }
}
