/*
 * Publish sends an IMessage, and Messages<T> exposes an observable stream of messages of that
 * type.
 */
using System;
using System.Reactive.Linq;

namespace BrasaRio.Services.Abstracts
{
    public interface IMessageHub
    {
        IObservable<T> Messages<T>() where T : IMessage;

        void Publish<T>(T newEvent) where T : IMessage;
    }
}
