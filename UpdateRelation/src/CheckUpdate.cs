/*
 * Decides whether a pending update can go ahead and starts the external updater executable. The
 * constructor fixes paths under the application base directory for the Temp download folder and
 * for the info file in the Version folder. BeginCheckUpdate reads that info file through
 * UpdateInfoReader and deletes the Temp folder when its contents are unusable. It then starts the
 * updater with a space-separated argument string and returns one flag that combines every check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Update.Relation
{
    public class CheckUpdate
    {
        /// <summary>
        /// Full path of the download folder; a usable pending download is expected as Temp.zip
        /// inside it.
        /// </summary>
        string TempDownloadFolder ;
        /// <summary>
        /// Full path of the info file, kept in step with updateInfoFileName by the constructor and
        /// the UpdateInfoFileName setter.
        /// </summary>
        string UpdateInfoFile = null;
        string currentVersion;
        string address;

        string updateAppName = "Update.exe";
        /// <summary>
        /// 更新器的名称,默认是"Update.exe"
        /// </summary>
        public string UpdateAppName
        {
            get { return updateAppName; }
            set { updateAppName = value; }
        }

        string updateInfoFileName = "UpdateInfo.xml";
        /// <summary>
        /// 更新文件的名称,默认是"UpdateInfo.xml"
        /// </summary>
        public string UpdateInfoFileName
        {
            get { return updateInfoFileName; }
            set { 
                updateInfoFileName = value;
                // Setting the name also rebuilds the full path, so a change made after
                // construction still points BeginCheckUpdate at Version\<name>.
                UpdateInfoFile = AppDomain.CurrentDomain.BaseDirectory + "Version\\" + value;           
            }
        }

        /// <summary>
        /// 构建更新类
        /// </summary>
        /// <param name="currentVersion">主程序的版本号</param>
        /// <param name="Address">web服务器的路径，以"/"结尾</param>
        public CheckUpdate(string currentVersion, string Address)
        {
            this.currentVersion = currentVersion;
            TempDownloadFolder = AppDomain.CurrentDomain.BaseDirectory + "Temp";
            this.address = Address;
            UpdateInfoFile = AppDomain.CurrentDomain.BaseDirectory + "Version\\" + updateInfoFileName;
        }

        /// <summary>
        /// success starts true and each failed check only sets it false, so later steps still run:
        /// the updater is started whenever its executable exists and no process of that name is
        /// running, even if the version file or the download was rejected. The result is true only
        /// when every check passed and the updater was launched.
        /// </summary>
        public bool BeginCheckUpdate(UpdatePattern pattern)
        {
            UpdateInfo info = null;
            bool success = true;

            #region 检测版本文件

            //检测Version文件夹中的更新文件是否存在
            if (!File.Exists(UpdateInfoFile))
            {
                success = false;
            }
            else
            {
                //检验版本文件
                info = UpdateInfoReader.SerializerRead(UpdateInfoFile);
            }
            #endregion

            #region 清理未完成的下载
            //检测是否存在未完成的下载
            if (!Directory.Exists(TempDownloadFolder))
                success = false;
            else
            {
                //Temp文件夹存在的情况
                if (info != null)
                {
                    // A matching version means there is nothing newer, so success becomes false
                    // and the Temp folder is deleted below. This is an exact string comparison, so
                    // "1.0" and "1.0.0" count as different.
                    if (info.LastedAvailableVerssion == currentVersion)
                    {
                        success = false;
                    }
                    else
                    {
                        //版本文件可用,检查文件
                        if (Directory.EnumerateFiles(TempDownloadFolder).Count() == 0)
                        {
                            //文件夹为空,不可用
                            success = false;
                        }
                        else
                        {
                            string newUpdateAppFile = TempDownloadFolder + @"\Temp.zip";
                            //判断压缩文件存在与否
                            if (!File.Exists(newUpdateAppFile))
                                success = false;
                            //判断压缩包后缀是否.zip
                            if (Path.GetExtension(newUpdateAppFile) != ".zip")
                                success = false;
                        }
                    }
                }
                else
                {
                    // A missing or unreadable info file leaves info null, so the Temp folder is
                    // discarded in this case too.
                    success = false;
                }

                //清空缓存文件夹
                if (!success)
                    Directory.Delete(TempDownloadFolder, true);
            }
            #endregion

            #region 更新程序

            //startinfo
            StringBuilder arg = new StringBuilder();
            //当前版本/主程序名/下载地址/升级方式/升级文件名
            arg.Append(currentVersion).Append(" ").
                Append(Process.GetCurrentProcess().ProcessName).Append(" ").
                Append(address).Append(" ").Append(pattern.ToString()).Append(" ")
                .Append(updateInfoFileName);

            // The arguments built above are not quoted. For example, version "1.2", process "Main"
            // and address "srv/" give "1.2 Main srv/ <pattern name> UpdateInfo.xml", so a value
            // containing a space becomes separate arguments. The running check drops the last four
            // characters of updateAppName, turning "Update.exe" into "Update", so the name must
            // end in a four-character extension.
            string updateApp = AppDomain.CurrentDomain.BaseDirectory + updateAppName;
            //更新程序自身自检
            if (File.Exists(updateApp))
            {
                //自检
                if (Process.GetProcessesByName(updateAppName.Substring(0, updateAppName.Length - 4)).Length > 0)
                {
                    //如果更新程序已在运行
                    success = false;
                }
                else
                {
                    //否则启动更新程序
                    Process.Start(updateApp, arg.ToString());
                }
            }
            else
            {
                // Without the updater executable nothing is launched.
                success = false;
            }

            #endregion

            return success;
        }

    }
}
