/*
 * Routes published messages through one shared Rx subject; each subscriber receives only messages
 * of the requested type published after it subscribes.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Concrete
{
    public class MessageHub : IMessageHub
    {
        public IObservable<T> Messages<T>() where T : IMessage
        {
            return subject.OfType<T>().AsObservable();
        }

        public void Publish<T>(T newEvent) where T : IMessage
        {
            subject.OnNext(newEvent);
        }

        private readonly Subject<IMessage> subject = new Subject<IMessage>(); 
    }
}
