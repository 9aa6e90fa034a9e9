// Stand-in of System.Windows.Interactivity's Behavior, TriggerBase, TriggerAction and EventTriggerBase for
// building and running the BrasaRio client without the vendor's library. A trigger runs its actions when
// OnEvent is called; an event trigger by default calls it on the element's CLR event named by GetEventName.
using System.Reflection;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        /// <summary>
        /// Attaching again just replaces the associated object, while the library's Behavior throws
        /// InvalidOperationException when it is already attached to another object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class TriggerAction : DependencyObject, IAttachedObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject) => AssociatedObject = dependencyObject;

        public void Detach() => AssociatedObject = null;

        /// <summary>
        /// Invoke always runs here, while the library's TriggerAction has an IsEnabled property and
        /// skips disabled actions.
        /// </summary>
        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerBase : DependencyObject, IAttachedObject
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection(this);
        }

        public TriggerActionCollection Actions { get; }

        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.AttachAll(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            Actions.DetachAll();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }
    }

    public abstract class EventTriggerBase<T> : TriggerBase where T : class
    {
        private EventInfo hooked;
        private Delegate handler;

        protected abstract string GetEventName();

        protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);

        protected override void OnAttached()
        {
            // Only the associated object's own CLR event is looked up, while the library's
            // EventTriggerBase can listen on another object set by SourceObject or SourceName.
            hooked = AssociatedObject.GetType().GetEvent(GetEventName());
            if (hooked == null)
                throw new ArgumentException("No event " + GetEventName() + " on " + AssociatedObject.GetType());

            var raise = typeof(EventTriggerBase<T>).GetMethod(nameof(OnSourceEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            handler = Delegate.CreateDelegate(hooked.EventHandlerType, this, raise);
            hooked.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching()
        {
            hooked?.RemoveEventHandler(AssociatedObject, handler);
            hooked = null;
        }

        private void OnSourceEvent(object sender, EventArgs eventArgs) => OnEvent(eventArgs);
    }
}
