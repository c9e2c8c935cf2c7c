/*
 * Modal notice that no newer version exists, with its system menu removed so that only the OK
 * button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Update
{
    public partial class NoUpdateWindow : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowWrapper.WindowMenuSetting.HideControlBox(this);
            base.OnSourceInitialized(e);
        }

        public NoUpdateWindow()
        {
            InitializeComponent();
            btnOk.Click += new RoutedEventHandler(btnOk_Click);
        }

        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
