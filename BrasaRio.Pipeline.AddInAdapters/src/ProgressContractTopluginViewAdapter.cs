/*
 * Lets plugin code use a host-side IProgress contract through the plugin-view progress interface,
 * passing every member call unchanged to the contract given at construction.
 */
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.AddInContracts;

namespace BrasaRio.Pipeline.AddInAdapters
{
	/// <summary>
	/// A special adapter that converts the <see cref="IProgress"/> plugin contract into the progress plugin view.
	/// </summary>
	public class ProgressContractTopluginViewAdapter : AddInViews.IProgress
	{
		readonly IProgress contract;

		ContractHandle handle;

		public ProgressContractTopluginViewAdapter(IProgress contract)
		{
			this.contract = contract;
			// Keeping the ContractHandle in a field holds a lifetime token on the contract for as
			// long as this adapter lives.
			handle = new ContractHandle(contract);
		}


		public bool IsCancellationRequested
		{
			get { return contract.IsCancellationRequested; }
		}

		public void Complete()
		{
			contract.Complete();
		}

		public void Cancel()
		{
			contract.Cancel();
		}

		public void UpdateTotal(int total, string message, bool clearStep = false)
		{
			contract.UpdateTotal(total, message, clearStep);
		}

		public void Step(int step, string message = null)
		{
			contract.Step(step, message);
		}
	}
}
