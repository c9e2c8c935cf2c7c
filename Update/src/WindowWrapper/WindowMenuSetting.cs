/*
 * Changes native styles of WPF windows through user32 calls: one method removes the title-bar
 * icon, the other removes the system menu and its close button.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;

namespace Update.WindowWrapper {
    class WindowMenuSetting {
        const int GWL_EXSTYLE = -20;  //修改ExStyle 
        const int WS_EX_DLGMODALFRAME = 0x01;    //定义扩展格式 
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_FRAMECHANGED = 0x0020;
        const uint WM_SETICON = 0x0080;

        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;  //右上角关闭按钮菜单项

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Adding the dialog modal frame extended style drops the icon; SetWindowPos with
        /// SWP_FRAMECHANGED redraws the frame, while the other flags keep size, position and Z
        /// order unchanged.
        /// </summary>
        public static void HideIcon(Window window)
        {    //隐藏图标 
            WindowInteropHelper wih = new WindowInteropHelper(window);
            IntPtr hwnd = wih.Handle;
            int currentExStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, currentExStyle | WS_EX_DLGMODALFRAME);
            SetWindowPos(hwnd, System.IntPtr.Zero, 0, 0, 0, 0, SWP_NOZORDER | SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Clears WS_SYSMENU from the window style, which removes the system menu and the title-bar
        /// close button.
        /// </summary>
        public static void HideControlBox(Window window)
        {  //隐藏系统菜单 
            WindowInteropHelper wih = new WindowInteropHelper(window);
            IntPtr hwnd = wih.Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
