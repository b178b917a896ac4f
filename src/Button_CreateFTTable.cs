/*
 * Holds a button that opens the project selection window over ArcGIS Pro as a non-modal window,
 * tagged as coming from the FT tables tool.
 */
using System;
using System.Windows;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
    internal class CreateFTTable : ArcGIS.Desktop.Framework.Contracts.Button
    {
        public void Execute()
        {
            try
            {
                // Reading the active layout throws when no layout view is active, and that error
                // is shown in a message box.
                _ = LayoutView.Active.Layout;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        protected override void OnClick()
        {
            try
            {
                wndSelectProject wnd = new wndSelectProject();
                wnd.SentFromTool = Globals.SelectAlignmentSenderType.FTTablesTool;
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Enabled = true;
        }
    }
}
