/*
 * Hands a host progress object to add-ins as the contract IProgress. Every member forwards
 * directly to the wrapped host view, and the adapter keeps no state of its own.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using IProgress = BrasaRio.Pipeline.AddInContracts.IProgress;
using IProgressHostView = BrasaRio.Pipeline.HostViews.IProgressHostView;

namespace BrasaRio.Pipeline.HostAdapters
{
    public class ProgressHostViewToContractAdapter : ContractBase, IProgress
    {
        private readonly IProgressHostView view;

        public ProgressHostViewToContractAdapter(IProgressHostView view)
        {
            this.view = view;
        }

        /// <summary>
        /// Read from the host on every access rather than cached, so polling sees the host's
        /// current value.
        /// </summary>
        public bool IsCancellationRequested => view.IsCancellationRequested;

        public void Complete()
        {
            view.Complete();
        }

        public void Cancel()
        {
            view.Cancel();
        }

        public void UpdateTotal(int total, string message, bool clearStep = false)
        {
            view.UpdateTotal(total, message, clearStep);
        }

        public void Step(int step, string message = null)
        {
            view.Step(step, message);
        }
    }
}
