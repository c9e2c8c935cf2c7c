/*
 * Window that, once loaded, closes the download window, runs App.InstallUpdate on the UI thread
 * and then closes itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Update
{
    /// <summary>
    /// InstallUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class InstallUpdate : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowWrapper.WindowMenuSetting.HideControlBox(this);
            base.OnSourceInitialized(e);
        }
        public InstallUpdate()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(InstallUpdate_Loaded);
        }

        /// <summary>
        /// Runs in Loaded so the window is already visible while the install blocks.
        /// </summary>
        void InstallUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            DownloadUpdate.Self.Close();
            App.InstallUpdate();
            Close();
        }
    }
}
