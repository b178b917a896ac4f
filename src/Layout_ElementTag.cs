/*
 * Implements a layout tool: each click on the layout selects what lies under the point and, if
 * exactly one element is found, opens the tag dialog for it. The click is buffered into a tiny
 * polygon so that elements touching the point are picked. Text elements take priority; only when
 * none are hit are other elements considered. Element selection runs on QueuedTask, and the dialog
 * opens after the await returns. isText tells the dialog which radio button to preselect.
 * KeepLastToolActive is set so the tool stays active for the next click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using LightningNexGen.Properties;

namespace LightningNexGen;

internal class Layout_ElementTag : LayoutTool
{
    public Layout_ElementTag()
    {
        SketchType = SketchGeometryType.Point;
        ApplicationOptions.LayoutOptions.KeepLastToolActive = true;
        // The cursor is set again on each activation so it shows even after another tool changed
        // it.
        Cursor = new Cursor(new MemoryStream(Resources.SelectCursor));
    }

    protected override Task OnToolActivateAsync(bool active)
    {
        Cursor = new Cursor(new MemoryStream(Resources.SelectCursor));
        return base.OnToolActivateAsync(active);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        var isText = true;
        var isSomethingSelected = false;
        await QueuedTask.Run(() =>
        {
            try
            {
                var pPoint = (MapPoint)geometry;
                // The buffer distance is in layout units; the resulting polygon is what selects
                // the elements under the click.
                var pPoly = (Polygon)GeometryEngine.Instance.Buffer(pPoint, .01);
                ActiveElementContainer.SelectElements(pPoly);
                var pElems = ActiveElementContainer.GetSelectedElements();
                var lstElem = new List<Element>();
                foreach (var thisElem in pElems)
                    if (thisElem is TextElement textElement)
                    {
                        lstElem.Add(textElement);
                        isText = true;
                    }

                // Non-text elements are collected only when no text element was hit, and isText
                // becomes false only on this path.
                if (lstElem.Count == 0)
                {
                    foreach (var thisElem in pElems)
                        if (thisElem is not TextElement)
                        {
                            lstElem.Add(thisElem);
                            isText = false;
                        }

                    // More than one candidate selects nothing on the active layout and opens no
                    // dialog.
                    if (lstElem.Count == 1)
                    {
                        LayoutView.Active.Layout.SelectElements(lstElem);
                        isSomethingSelected = true;
                    }
                }
                else if (lstElem.Count == 1)
                {
                    LayoutView.Active.Layout.SelectElements(lstElem);
                    isSomethingSelected = true;
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(
                    $"There was an error selecting the text or band: {ex.Message}.", false);
            }
        });
        try
        {
            // The dialog is modal and centred on the main window. It is skipped when the click did
            // not resolve to exactly one element.
            if (isSomethingSelected)
            {
                var wndTagElm = new wndTagElement();
                if (isText)
                    wndTagElm.radText.IsChecked = true;
                else
                    wndTagElm.radBand.IsChecked = true;
                wndTagElm.Owner = Application.Current.MainWindow;
                wndTagElm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wndTagElm.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine(
                $"There was an error opening the text or band window: {ex.Message}.", false);
        }

        ApplicationOptions.LayoutOptions.KeepLastToolActive = true;
        return true;
    }
}
