// Replaces DevExpress.Mvvm: ViewModelBase, the base the code's view models derive from.
namespace DevExpress.Mvvm
{
    public class ViewModelBase
    {
    }
}
