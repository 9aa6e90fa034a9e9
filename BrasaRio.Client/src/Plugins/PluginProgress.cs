/*
 * Adapts an IProgress to the plugin-side progress view by forwarding each call unchanged; a null
 * progress is rejected at construction.
 */
using System;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Plugins
{
   public class PluginProgress : IProgressHostView
   {
      private readonly IProgress progress;

      public PluginProgress(IProgress progress)
      {
         this.progress = progress ?? throw new ArgumentNullException();
      }

      /// <summary>
      /// Reads the wrapped progress's cancellation token, so a cancel from either side becomes
      /// visible here.
      /// </summary>
      public bool IsCancellationRequested => progress.CancellationToken.IsCancellationRequested;

      public void Complete()
      {
         progress.Complete();
      }

      public void Cancel()
      {
         progress.Cancel();
      }

      public void UpdateTotal(int total, string message, bool clearStep = false)
      {
         progress.UpdateTotal(total, message, clearStep);
      }

      public void Step(int step, string message = null)
      {
         progress.Step(step, message);
      }
   }
}
