/*
 * Internal delegate for handlers receiving a sender and LoadingTreeEventArgs; usable only inside
 * this assembly.
 */
using System.Reactive.Concurrency;
using System.Windows.Threading;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
  internal delegate void LoadingTreeEventHandler(object sender, LoadingTreeEventArgs a);
}
