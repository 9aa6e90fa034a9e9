/*
 * Internal generic delegate whose handlers receive a sender and an UpdateEventArgs<T>, so each
 * payload type T gets its own handler type.
 */
using System.Reactive.Concurrency;
using System.Windows.Threading;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
  internal delegate void UpdateEventHandler<T>(object sender, UpdateEventArgs<T> a);
}
