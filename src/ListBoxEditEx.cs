/*
 * A click on an unnamed CheckEdit in the list flips that box directly and marks the event handled,
 * so the list itself never sees it. A null state stays null, and other clicks follow the base
 * path.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace LightningNexGen
{
    public class ListBoxEditEx : ListBoxEdit
    {
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            BaseEdit obj = BaseEdit.GetOwnerEdit(e.OriginalSource as DependencyObject);
            if (obj is CheckEdit && string.IsNullOrEmpty(((CheckEdit)obj).Name))
            {
                e.Handled = true;
                obj.SetValue(BaseEdit.EditValueProperty, ((CheckEdit)obj).IsChecked == null ? (bool?)null : !((CheckEdit)obj).IsChecked.Value);
            }
            else base.OnPreviewMouseDown(e);
        }
    }
}
