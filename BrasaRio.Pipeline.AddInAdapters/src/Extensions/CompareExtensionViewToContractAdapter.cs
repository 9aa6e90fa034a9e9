using System.AddIn.Pipeline;
using BrasaRio.Pipeline.AddInContracts.Extensions;

namespace BrasaRio.Pipeline.AddInAdapters.Extensions
{
	/// <summary>
	/// This adapter wrap particular plugin implementation for compare extension to compare extension
	/// plugin contract.
	/// </summary>
	public class CompareExtensionViewToContractAdapter : ContractBase, ICompareExtension
	{
		readonly AddInViews.Extensions.ICompareExtension view;

		public CompareExtensionViewToContractAdapter(AddInViews.Extensions.ICompareExtension view)
		{
			this.view = view;
		}

		/// <summary>
		/// Determines if compare command should be enabled for given item.
		/// </summary>
		/// <param name="path">Item path selected for diff.</param>
		public bool CanStartCompare(string path)
		{
			// The call goes straight to the plugin, and the path is passed through unchecked.
			return view.CanStartCompare(path);
		}
	}
}
