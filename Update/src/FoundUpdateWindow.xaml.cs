/*
 * Modal prompt asking whether to download a found update, with its system menu removed; ShowDialog
 * returns the user's choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Update
{
    public partial class FoundUpdateWindow : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowWrapper.WindowMenuSetting.HideControlBox(this);
            base.OnSourceInitialized(e);
        }
        bool Download = false;
        public FoundUpdateWindow()
        {
            InitializeComponent();
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            btnDownload.Click += new RoutedEventHandler(btnDownload_Click);
        }

        void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Hide ends the modal loop but keeps the window alive; CheckVersion closes it later.
            Download = true;
            Hide();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Download = false;
            Hide();
        }
        /// <summary>
        /// Returns false unless the download button was pressed.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return Download;
        }
    }
}
