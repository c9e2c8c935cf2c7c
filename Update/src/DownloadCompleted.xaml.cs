/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Update
{
	/// <summary>
	/// DownloadCompleted.xaml 的交互逻辑
	/// </summary>
	public partial class DownloadCompleted : Window
	{
		public DownloadCompleted()
		{
			this.InitializeComponent();
		}
	}
}
