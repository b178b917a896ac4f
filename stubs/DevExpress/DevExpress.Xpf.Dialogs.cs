// Replaces DevExpress.Xpf.Dialogs: the file and folder dialogs, handing on to the WPF (Microsoft.Win32) dialogs.
using System;
using Microsoft.Win32;

namespace DevExpress.Xpf.Dialogs
{
    public class DXOpenFileDialog
    {
        private readonly OpenFileDialog dialog = new OpenFileDialog();

        public string FileName { get { return dialog.FileName; } set { dialog.FileName = value; } }
        public string Filter { get { return dialog.Filter; } set { dialog.Filter = value; } }
        public int FilterIndex { get { return dialog.FilterIndex; } set { dialog.FilterIndex = value; } }
        public string InitialDirectory { get { return dialog.InitialDirectory; } set { dialog.InitialDirectory = value; } }
        public bool Multiselect { get { return dialog.Multiselect; } set { dialog.Multiselect = value; } }
        public string Title { get { return dialog.Title; } set { dialog.Title = value; } }

        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }

    public class DXSaveFileDialog : IDisposable
    {
        private readonly SaveFileDialog dialog = new SaveFileDialog();

        public string FileName { get { return dialog.FileName; } set { dialog.FileName = value; } }
        public string Filter { get { return dialog.Filter; } set { dialog.Filter = value; } }
        public string InitialDirectory { get { return dialog.InitialDirectory; } set { dialog.InitialDirectory = value; } }
        public string Title { get { return dialog.Title; } set { dialog.Title = value; } }

        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }

        public void Dispose()
        {
        }
    }

    public class DXFolderBrowserDialog
    {
        private readonly OpenFolderDialog dialog = new OpenFolderDialog();

        public string Description { get { return dialog.Title; } set { dialog.Title = value; } }
        public string SelectedPath { get { return dialog.FolderName; } set { dialog.FolderName = value; } }

        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }
}
