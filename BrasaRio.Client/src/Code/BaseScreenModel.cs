/*
 * A Caliburn.Micro screen that gathers disposables passed to RegisterForDispose and disposes them
 * all together when the screen itself is disposed.
 */
using System;
using System.Reactive.Disposables;
using Caliburn.Micro;

namespace BrasaRio.Client.Code
{
    public class BaseScreenModel : Screen, IDisposable
    {
        private readonly CompositeDisposable compositeDisposable = new CompositeDisposable();

        protected void RegisterForDispose(IDisposable objectToDispose)
        {
            compositeDisposable.Add(objectToDispose);
        }

        public void Dispose()
        {
            compositeDisposable.Dispose();
        }
    }
}
