/*
 * Opens the progress dialog and hands back a Progress object through which a running operation
 * reports its state. Progress mutates one OperationProgressItem and pushes that same instance
 * through a Subject, exposed as Status, after each change. It also carries a cancellation token,
 * which Cancel signals.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class ProgressHelper
  {
    private readonly Lazy<IDialogsService> dialogsService;

    public ProgressHelper(Lazy<IDialogsService> dialogsService) => this.dialogsService = dialogsService;

    /// <summary>
    /// The dialog is opened on a thread-pool task, so the caller gets the progress object back
    /// without waiting. Updates sent before the dialog subscribes to Status are not replayed, since
    /// a Subject only forwards to current subscribers.
    /// </summary>
    public IProgress StartProgress()
    {
      var progress = new Progress();
      Task.Run(() =>
      {
        dialogsService.Value.Open(Dialog.ProgressUI, progress);
      });

      return progress;
    }

    public class Progress : IProgress
    {
      private readonly CancellationTokenSource tokenSource;

      private readonly OperationProgressItem currentProgressItem;
      private readonly Subject<OperationProgressItem> status;

      public CancellationToken CancellationToken => tokenSource.Token;


      public int MessageMaxLenght => 60;

      public IObservable<OperationProgressItem> Status => status;

      public Progress()
      {
        currentProgressItem = new OperationProgressItem();
        status = new Subject<OperationProgressItem>();
        tokenSource = new CancellationTokenSource();
      }

      public void Complete()
      {
        // Ends the Status stream for its subscribers.
        status.OnCompleted();
      }

      public void Cancel()
      {
        tokenSource?.Cancel();
      }

      public void Step(string message = null)
      {
        // Counts one unit; an empty message keeps the previous text.
        currentProgressItem.Current++;
        if (!string.IsNullOrEmpty(message))
          currentProgressItem.Message = message;
        status.OnNext(currentProgressItem);
      }

      public void Step(int step, string message = null)
      {
        currentProgressItem.Current += step;
        if (!string.IsNullOrEmpty(message))
          currentProgressItem.Message = message;
        status.OnNext(currentProgressItem);
      }

      /// <summary>
      /// With a known total size, Current becomes a percentage rounded to one decimal, so 250 of
      /// 1000 bytes gives 25.0; without one, each call counts one unit. A plain int argument picks
      /// the int overload, so this overload needs a long value.
      /// </summary>
      public void Step(long fileSizeStep, string message = null)
      {
        if (currentProgressItem.TotalFileSize != 0)
        {
          currentProgressItem.CurrentFileSize += fileSizeStep;
          currentProgressItem.Current = Math.Round(currentProgressItem.CurrentFileSize * 100.0 / currentProgressItem.TotalFileSize, 1);
        }
        else
        {
          currentProgressItem.Current += 1;
        }

        if (!string.IsNullOrEmpty(message))
          currentProgressItem.Message = message;
        status.OnNext(currentProgressItem);
      }

      /// <summary>
      /// clearStep restarts the count from zero for a new phase.
      /// </summary>
      public void UpdateTotal(int total, string message, bool clearStep = false)
      {
        currentProgressItem.Total = total;
        currentProgressItem.Message = message;
        if (clearStep)
          currentProgressItem.Current = 0;
        status.OnNext(currentProgressItem);
      }

      public void UpdateTotal(string message, long totalFileSize, bool clearStep = false)
      {
        // Total is fixed at 100 because the byte-based Step reports Current as a percentage.
        currentProgressItem.Total = 100;
        currentProgressItem.TotalFileSize = totalFileSize;
        currentProgressItem.Message = message;
        if (clearStep)
        {
          currentProgressItem.Current = 0;
          currentProgressItem.CurrentFileSize = 0;
        }

        status.OnNext(currentProgressItem);
      }

      public void UpdateMessage(string message)
      {
        currentProgressItem.Message = message;
        status.OnNext(currentProgressItem);
      }
    }
  }
}
