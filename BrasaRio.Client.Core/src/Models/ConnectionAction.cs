/*
 * Connection operations with implicit values 0 to 7, in declaration order.
 */
namespace BrasaRio.Client.Core.Models
{
  public enum ConnectionAction
  {
    ConnectDisconnect,
    New,
    Edit,
    Remove,
    Refresh,
    SilentConnect,
    ConnectionWasDisconnected,
    CancelReconnecting
  }
}
