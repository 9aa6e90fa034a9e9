using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Concrete.Base
{
    /// <summary>
    /// Base of the view models: property change notification, and disposal of what the view
    /// model registered (subscriptions, child view models).
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised once, when Dispose starts and before the registered objects are disposed.
        /// </summary>
        public event EventHandler DisposingEvent;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnNotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The object is disposed together with this view model; null is ignored.
        /// </summary>
        protected void RegisterForDispose(IDisposable disposable)
        {
            if (disposable != null)
            {
                disposables.Add(disposable);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            DisposingEvent?.Invoke(this, EventArgs.Empty);

            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }

            disposables.Clear();
        }
    }
}
