// Stand-in of System.Windows.Interactivity's Interaction and its collections for building and running the
// BrasaRio client without the vendor's library: each element keeps its behaviors and triggers, attached to
// it as they are added and detached as they are removed.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
                obj.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection(obj));
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
                obj.SetValue(TriggersProperty, triggers = new TriggerCollection(obj));
            return triggers;
        }
    }

    public class AttachableCollection<T> : Collection<T> where T : IAttachedObject
    {
        private readonly Func<DependencyObject> owner;

        internal AttachableCollection(Func<DependencyObject> owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only Add, Insert, Remove and RemoveAt pass through these overrides, so Clear and setting
        /// by index neither attach nor detach here, whereas the library's attachable collections
        /// attach and detach items on every change.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            // The same item may be added twice and is attached each time, while the library throws
            // InvalidOperationException for a duplicate.
            base.InsertItem(index, item);
            if (owner() != null)
                item.Attach(owner());
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        internal void AttachAll(DependencyObject dependencyObject)
        {
            foreach (var item in this)
                item.Attach(dependencyObject);
        }

        internal void DetachAll()
        {
            foreach (var item in this)
                item.Detach();
        }
    }

    public class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection(DependencyObject owner)
            : base(() => owner)
        {
        }
    }

    public class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner)
            : base(() => owner)
        {
        }
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection(TriggerBase trigger)
            : base(() => ((IAttachedObject)trigger).AssociatedObject)
        {
        }
    }
}
