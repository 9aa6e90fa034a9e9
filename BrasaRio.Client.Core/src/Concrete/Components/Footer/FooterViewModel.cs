/*
 * Drives a status footer from message-hub events. A ConnectionChanged message either fills the
 * user, server, security and read-only fields from the shared context or clears them, and
 * StatusUpdated and DownloadQuotaMessage messages each update a single field. While connected, a
 * 20-second poll asks the client service whether the connection is still alive. When the poll
 * reports the connection lost, it stops itself and publishes a disconnection request. All hub
 * subscriptions are registered for disposal with the view model.
 */
using BrasaRio.Client.Core.Concrete.Base;
using System;
using System.Reactive.Linq;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;

namespace BrasaRio.Client.Core.Concrete.Components.Footer
{
  public class FooterViewModel : BaseViewModel
  {
    private readonly IClientService clientService;
    private readonly IMessageHub messageHub;
    private string userName;
    private bool isDownloadQuotaExceeded;
    private string server;
    private string statusText;
    private bool isConnected;
    /// <summary>
    /// Set from the periodic server check, while IsConnected follows ConnectionChanged messages, so
    /// the two can differ until a poll detects a drop.
    /// </summary>
    private bool isReallyConnected;
    private bool isConnectionSecure;
    private bool isReadOnly;
    /// <summary>
    /// Holds the polling subscription started on each connect; disposing it stops the checks.
    /// </summary>
    private IDisposable timer;
    private IContext context;

    public string UserName
    {
      get { return userName; }
      set
      {
        userName = value;
        OnNotifyPropertyChanged("UserName");
      }
    }

    public bool IsDownloadQuotaExceeded
    {
      get { return isDownloadQuotaExceeded; }
      set
      {
        isDownloadQuotaExceeded = value;
        OnNotifyPropertyChanged("IsDownloadQuotaExceeded");
      }
    }

    public string Server
    {
      get { return server; }
      set
      {
        server = value;
        OnNotifyPropertyChanged("Server");
      }
    }

    public string StatusText
    {
      get { return statusText; }
      set
      {
        statusText = value;
        OnNotifyPropertyChanged("StatusText");
      }
    }

    public bool IsConnected
    {
      get { return isConnected; }
      set
      {
        isConnected = value;
        OnNotifyPropertyChanged("IsConnected");
      }
    }

    public bool IsReallyConnected
    {
      get { return isReallyConnected; }
      set
      {
        isReallyConnected = value;
        OnNotifyPropertyChanged("IsReallyConnected");
      }
    }

    public bool IsConnectionSecure
    {
      get { return isConnectionSecure; }
      set
      {
        isConnectionSecure = value;
        OnNotifyPropertyChanged("IsConnectionSecure");
      }
    }

    public bool IsReadOnly
    {
      get { return isReadOnly; }
      set
      {
        isReadOnly = value;
        OnNotifyPropertyChanged("IsReadOnly");
      }
    }

    public FooterViewModel(IMessageHub messageHub, IClientService clientService, IContext context)
    {
      this.clientService = clientService;
      this.messageHub = messageHub;
      this.context = context;
      IsDownloadQuotaExceeded = false;

      // Connection changes are observed on the dispatcher, so the property notifications below are
      // raised on the UI thread.
      var observeOnDispatcher = messageHub.Messages<ConnectionChanged>()
        .ObserveOnDispatcher();

      RegisterForDispose(observeOnDispatcher
          .Subscribe(m =>
            {
              if (m.IsConnected)
              {
                  IsDownloadQuotaExceeded = false;
                  UserName = context.UserName;
                  Server = context.ServerName;
                  IsConnectionSecure = context.IsConnectionSecure;
                  IsConnected = true;
                  IsReallyConnected = true;
                  IsReadOnly = context.IsReadOnly;

                  // The first check runs only after one full 20-second period, because Interval
                  // does not emit at time zero.
                  timer = CreateTimer();
              }
              else
              {
                  IsDownloadQuotaExceeded = false;
                  // Null-conditional because a disconnect can arrive before any connect has
                  // created the timer.
                  timer?.Dispose();
                  IsConnected = false;
                  IsReallyConnected = false;
                  StatusText = String.Empty;
                  UserName = String.Empty;
                  Server = String.Empty;
                  IsReadOnly = false;
              }
            }));

      // StatusUpdated and quota messages are not moved to the dispatcher, so these setters notify
      // on whichever thread publishes the message.
      RegisterForDispose(
        messageHub.Messages<StatusUpdated>()
          .Subscribe(e => { StatusText = e.StatusText; }));

      RegisterForDispose(
        messageHub.Messages<DownloadQuotaMessage>()
          .Subscribe(e => { IsDownloadQuotaExceeded = e.IsDownloadQuotaExceeded; }));
    }

    /// <summary>
    /// Each tick runs an async lambda that Subscribe does not await, so the next tick is not held
    /// back by a slow check.
    /// </summary>
    private IDisposable CreateTimer()
    {
      TimeSpan period = TimeSpan.FromSeconds(20);

      return Observable
          .Interval(period)
          .Subscribe(async x =>
          {
              try
              {
                  // The awaited result both updates the bound flag and decides below whether
                  // polling stops.
                  IsReallyConnected = await clientService.CheckIfConnected();

                  if (!IsReallyConnected)
                  {
                      // Disposes the subscription this method returned, through the field, and
                      // then asks for the connection named in the context to be treated as
                      // disconnected.
                      timer.Dispose();

                      this.messageHub.Publish(new ConnectionChangeRequested
                      {
                          Action = Models.ConnectionAction.ConnectionWasDisconnected,
                          ConnectionName = this.context.ConnectionName
                      });
                  }
              }
              catch(LogoutException ex)
              {
                // A LogoutException is turned into an ErrorMessage for the hub instead of escaping
                // the tick; other exception types are not caught here.
                IsDownloadQuotaExceeded = false;
                this.messageHub.Publish(new ErrorMessage { Exception = ex });
              }
          });
    }
  }
}
