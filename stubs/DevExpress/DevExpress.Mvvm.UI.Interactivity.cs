// Replaces DevExpress.Mvvm.UI.Interactivity: Interaction.Behaviors, the attached list of behaviours (XAML dxmvvm), and
// Behavior, which is attached to the element that holds it.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        internal DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            AssociatedObject = owner;
            OnAttached();
        }

        internal abstract void OnAttached();
    }

    public class BehaviorCollection : ObservableCollection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only insertion attaches; a behaviour removed from the list stays attached, whereas
        /// DevExpress detaches behaviours taken out of the collection.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject d)
        {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(d);
                d.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
