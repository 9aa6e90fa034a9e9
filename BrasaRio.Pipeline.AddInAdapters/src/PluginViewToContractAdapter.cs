using System;
using System.AddIn.Pipeline;
using System.IO;
using BrasaRio.Pipeline.AddInContracts;
using BrasaRio.Pipeline.AddInContracts.Display;
using BrasaRio.Pipeline.AddInContracts.Extensions;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.PluginResults;

namespace BrasaRio.Pipeline.AddInAdapters
{
	/// <summary>
	/// Add-ins extend the application functionality. This adapter wraps a specific plugin
	/// implementation to plugin contract.
	/// </summary>
	[AddInAdapter]
	public class PluginViewToContractAdapter : ContractBase, IPluginContract
	{
		/// <summary>
		/// Every member forwards to this view, so the adapter is only as usable as the plugin
		/// instance it wraps.
		/// </summary>
		readonly AddInViews.IPluginView view;

		public PluginViewToContractAdapter(AddInViews.IPluginView view)
		{
			this.view = view;
		}

		/// <summary>
		/// Plugin name
		/// </summary>
		public string Name
		{
			get { return view.Name; }
		}

		/// <summary>
		/// Type of plugin represents what extension points does plugin implements
		/// </summary>
		public PluginType Type
		{
			get
			{
				// Each view value maps to the contract value of the same name; a value added to
				// the view enum without a case here makes this getter throw.
				switch (view.Type)
				{
					case AddInViews.PluginType.UI:
						return PluginType.UI;
					case AddInViews.PluginType.Background:
						return PluginType.Background;
					case AddInViews.PluginType.CustomFooter:
						return PluginType.CustomFooter;
					case AddInViews.PluginType.UnpackEmail:
						return PluginType.UnpackEmail;
					case AddInViews.PluginType.MergeTags:
						return PluginType.MergeTags;
					case AddInViews.PluginType.Compare:
						return PluginType.Compare;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// This method is used to initialize plugin. The method is called on the plugin
		/// loading, plugin log on and on repository log on.
		/// </summary>
		/// <param name="api">Plugin API</param>
		public void Initialize(IPluginApi api)
		{
			view.Initialize(new PluginApiContractToPluginViewAdapter(api));
		}

		/// <summary>
		/// This method determines what display options are used for this plugin.
		/// </summary>
		public DisplayOptions DisplayOptions
		{
			get { return (DisplayOptions)view.DisplayOptions; }
		}

		/// <summary>
		/// This method should return specific display option or null if it does not supports this combination of options.
		/// If app some options are not supported by the plugin this function should always return null
		/// for unsupported options.
		/// </summary>
		/// <param name="option">Display option to query</param>
		/// <returns>Display options provider or null</returns>
		public IOption FindDisplayOption(DisplayOptions option)
		{
			// The plugin is queried once, and the result is wrapped only when its runtime type
			// matches the requested option, so a provider of the wrong kind yields null rather
			// than a mismatched adapter.
			var result = view.FindDisplayOption((AddInViews.Display.DisplayOptions)option);

			if (option == DisplayOptions.MainMenu)
			{
				var menu = result as AddInViews.Display.IMainMenuOption;
				if (menu != null)
				{
					return new AddInAdapters.Display.MainMenuOptionPluginViewToContractAdapter(menu);
				}
			}

			if (option == DisplayOptions.ContextMenu)
			{
				var menu = result as AddInViews.Display.IContextMenuOption;
				if (menu != null)
				{
					return new AddInAdapters.Display.ContextMenuOptionPluginViewToContractAdapter(menu);
				}
			}

			if (option == DisplayOptions.Panel)
			{
				var panel = result as AddInViews.Display.IPanelOption;
				if (panel != null)
				{
					return new AddInAdapters.Display.PanelOptionPluginViewToContractAdapter(panel);
				}
			}

			if (option == DisplayOptions.Settings)
			{
				var settings = result as AddInViews.Display.ISettingsOption;
				if (settings != null)
				{
					return new AddInAdapters.Display.SettingsPluginViewToContractAdapter(settings);
				}
			}

			if (option == DisplayOptions.Toolbar)
			{
				var toolbar = result as AddInViews.Display.IToolbarOption;
				if (toolbar != null)
				{
					return new AddInAdapters.Display.ToolbarOptionPluginViewToContractAdapter(toolbar);
				}
			}

			// Options not listed above, or a null or mismatched result from the plugin, all reach
			// this point and give null.
			return null;
		}

		/// <summary>
		/// Indicates if can run the plugin now
		/// </summary>
		/// <param name="args">Arguments to run plugin with </param>
		public bool CanRun(object[] args = null)
		{
			// Contract descriptors are rebuilt as view types first, so the plugin never receives a
			// contract model object.
			return view.CanRun(ConvertArguments(args));
		}

		/// <summary>
		/// This function represents the point with which the host communicates to plugin.
		/// An asynchronous way to run the plugin feature. Instead of using this method
		/// the main panel or context menu can be used.
		/// </summary>
		/// <returns>Result of the plugin operation. Null if canceled</returns>
		public PluginResult Run(object[] args = null)
		{
			// Runs synchronously on the calling thread; a null result from the plugin, meaning
			// canceled, passes through as null.
			var result = view.Run(ConvertArguments(args));

			return ConvertResult(result);
		}

		/// <summary>
		/// This method determines what extension is used for this plugin.
		/// </summary>
		/// <returns>Extension provider or null</returns>
		public IExtension Extension
		{
			get
			{
				// Merge is tested before compare, so an object that implements both is exposed
				// only as a merge extension.
				var extension = view.Extension;

				var mergeExtension = extension as AddInViews.Extensions.IMergeExtension;
				if (mergeExtension != null)
				{
					return new AddInAdapters.Extensions.MergeExtensionViewToContractAdapter(mergeExtension);
				}

				var compareExtension = extension as AddInViews.Extensions.ICompareExtension;
				if (compareExtension != null)
				{
					return new AddInAdapters.Extensions.CompareExtensionViewToContractAdapter(compareExtension);
				}

				return null;
			}
		}

		/// <summary>
		/// Derived result types are checked before the base fallback; an unknown subclass keeps
		/// only its error message and success flag.
		/// </summary>
		PluginResult ConvertResult(AddInViews.PluginResults.PluginResult result)
		{
			if (result == null)
			{
				return null;
			}

			var stringResult = result as AddInViews.PluginResults.StringPluginResult;
			if (stringResult != null)
			{
				return new StringPluginResult { ErrorMessage = result.ErrorMessage, Value = stringResult.Value, Success = result.Success };
			}

			var fileResult = result as AddInViews.PluginResults.FilePluginResult;
			if (fileResult != null)
			{
				return new FilePluginResult { ErrorMessage = result.ErrorMessage, FilePath = fileResult.FilePath, Success = result.Success };
			}

			return new PluginResult { ErrorMessage = result.ErrorMessage, Success = result.Success };
		}

		object[] ConvertArguments(object[] args)
		{
			// A null argument array stays null instead of becoming empty, so the plugin can tell
			// the two apart.
			object[] result = null;

			if (args != null)
			{
				result = new object[args.Length];

				for (int i = 0; i < args.Length; i++)
				{
					// NamedDescriptor is tested before ItemDescriptor, which keeps the name if one
					// contract type derives from the other.
					if (args[i] is AddInContracts.Models.NamedDescriptor)
					{
						var arg = (AddInContracts.Models.NamedDescriptor)args[i];

						result[i] = new AddInViews.Models.NamedDescriptor
						{
							IsFolder = arg.IsFolder,
							Path = arg.Path,
							Name = arg.Name
						};
					}
					else if (args[i] is AddInContracts.Models.ItemDescriptor)
					{
						var arg = (AddInContracts.Models.ItemDescriptor)args[i];

						result[i] = new AddInViews.Models.ItemDescriptor
						{
							IsFolder = arg.IsFolder,
							Path = arg.Path
						};
					}
					else
					{
						// Any other argument is handed over as the same reference, unchanged.
						result[i] = args[i];
					}
				}
			}

			return result;
		}
	}
}
