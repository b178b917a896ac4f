// Replaces DevExpress.Xpf.WindowsUI: PageView / PageViewItem (tab-like page hosts) and WinUIMessageBox.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI
{
    public class PageView : TabControl
    {
    }

    public class PageViewItem : TabItem
    {
    }

    public static class WinUIMessageBox
    {
        /// <summary>
        /// Uses the plain WPF MessageBox, unlike DevExpress's styled dialog.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
