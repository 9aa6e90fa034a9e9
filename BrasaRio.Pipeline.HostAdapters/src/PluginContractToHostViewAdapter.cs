/*
 * Wraps a plugin contract from the System.AddIn pipeline so the host can use it through its own
 * plugin view interface. Each member forwards to the contract and translates between contract
 * types and host view types: enums, call arguments, display options, extensions and run results. A
 * ContractHandle is created in the constructor and held until Unload disposes it. Arguments go
 * from host to contract through ConvertArguments, and results come back through ConvertResult.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.HostAdapters.Display;
using BrasaRio.Pipeline.HostAdapters.Extensions;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Display;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostAdapters
{
    /// <summary>
    /// Adapts an IPluginContract to the host infrastructure.
    /// </summary>
    [HostAdapter]
    public class PluginContractToHostViewAdapter : IPluginHostView
    {
        private readonly AddInContracts.IPluginContract contract;
        /// <summary>
        /// Holds a lifetime token on the contract for as long as the adapter is in use; it is
        /// released only when Unload disposes it.
        /// </summary>
        private readonly ContractHandle handle;

        public PluginContractToHostViewAdapter(AddInContracts.IPluginContract contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        public string Name
        {
            get { return contract.Name; }
        }

        public PluginType Type
        {
            get
            {
                // Maps each contract enum value to the host value of the same name. Any contract
                // value not listed here, such as one added to the contract enum but not to this
                // switch, throws ArgumentOutOfRangeException.
                switch (contract.Type)
                {
                    case AddInContracts.PluginType.UI:
                        return PluginType.UI;
                    case AddInContracts.PluginType.Background:
                        return PluginType.Background;
                    case AddInContracts.PluginType.Compare:
                        return PluginType.Compare;
                    case AddInContracts.PluginType.CustomFooter:
                        return PluginType.CustomFooter;
                    case AddInContracts.PluginType.UnpackEmail:
                        return PluginType.UnpackEmail;
                    case AddInContracts.PluginType.MergeTags:
                        return PluginType.MergeTags;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public void Initialize(IPluginApi api)
        {
            // The host API is wrapped in an adapter so the contract side receives a contract-typed
            // API and never sees host view types.
            contract.Initialize(new PluginApiHostViewToContractAdapter(api));
        }

        public DisplayOptions DisplayOptions
        {
            get
            {
                // Unlike Type, this is a direct numeric cast, so it depends on the two
                // DisplayOptions enums keeping the same underlying values.
                return (DisplayOptions)contract.DisplayOptions;
            }
        }

        public IOption FindDisplayOption(DisplayOptions option)
        {
            // The requested option is cast to the contract enum by value. The branch below then
            // checks that the contract's object implements the interface matching that option.
            // Null is returned in three cases: the contract returns null, it returns an object of
            // the wrong interface, or the option is not one of the five handled here.
            var result = contract.FindDisplayOption((AddInContracts.Display.DisplayOptions)option);

            if (option == DisplayOptions.MainMenu)
            {
                var x = result as AddInContracts.Display.IMainMenuOption;

                if (x != null)
                {
                    return new MainMenuOptionContractToHostViewAdapter(x);
                }
            }
            else if (option == DisplayOptions.ContextMenu)
            {
                var x = result as AddInContracts.Display.IContextMenuOption;

                if (x != null)
                {
                    return new ContextMenuOptionContractToHostViewAdapter(x);
                }
            }
            else if (option == DisplayOptions.Panel)
            {
                var x = result as AddInContracts.Display.IPanelOption;

                if (x != null)
                {
                    return new PanelOptionContractToHostViewAdapter(x);
                }
            }
            else if (option == DisplayOptions.Settings)
            {
                var x = result as AddInContracts.Display.ISettingsOption;
                
                if (x != null)
                {
                    return new SettingsOptionContractToHostViewAdapter(x);
                }
            }
            else if (option == DisplayOptions.Toolbar)
            {
                var x = result as AddInContracts.Display.IToolbarOption;

                if (x != null)
                {
                    return new ToolbarOptionContractToHostViewAdapter(x);
                }
            }

            return null;
        }

        public bool CanRun(object[] args = null)
        {
            // Arguments are converted first, so the contract receives contract model types. A null
            // args array stays null.
            return contract.CanRun(ConvertArguments(args));
        }

        public PluginResult Run(object[] args = null)
        {
            // The contract's result is converted back into a host result type. A null result from
            // the contract becomes null.
            var result = contract.Run(ConvertArguments(args));

            return ConvertResult(result);
        }

        public IExtension Extension
        {
            get
            {
                var result = contract.Extension;

                // The merge check comes first, so an object implementing both extension interfaces
                // is exposed as a merge extension. An object implementing neither yields null.
                var merge = result as AddInContracts.Extensions.IMergeExtension;

                if (merge != null)
                {
                    return new MergeExtensionContractToHostViewAdapter(merge);
                }
                
                var compare = result as AddInContracts.Extensions.ICompareExtension;
                
                if (compare != null)
                {
                    // Unlike the merge adapter, the compare adapter is also given the plugin
                    // contract itself.
                    return new CompareExtensionContractToHostViewAdapter(compare, contract);
                }

                return null;
            }
        }
        
        public void Unload()
        {
            // Disposing the handle revokes the lifetime token acquired in the constructor.
            handle.Dispose();
        }

        private PluginResult ConvertResult(AddInContracts.PluginResults.PluginResult result)
        {
            // The subtypes are tested before the base case. A contract result of any other type
            // falls through to the plain PluginResult and keeps only ErrorMessage and Success. A
            // null result reaches the final return and yields null.
            var typed = result as AddInContracts.PluginResults.StringPluginResult;

            if (typed != null)
            {
                return new StringPluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Value = typed.Value,
                    Success = result.Success
                };
            }
            
            var file = result as AddInContracts.PluginResults.FilePluginResult;

            if (file != null)
            {
                return new FilePluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    FilePath = file.FilePath,
                    Success = result.Success
                };
            }

            if (result != null)
            {
                return new PluginResult
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success
                };
            }

            return null;
        }

        private object[] ConvertArguments(object[] args)
        {
            // Builds a new array of the same length as args. Each element that is a host model
            // type is copied into its contract counterpart, and every other element is passed
            // through. For example, [NamedDescriptor, "x"] becomes [contract NamedDescriptor,
            // "x"]. When args is null, null is returned.
            object[] converted = null;

            if (args != null)
            {
                converted = new object[args.Length];

                for (var i = 0; i < args.Length; i++)
                {
                    // NamedDescriptor is tested before ItemDescriptor, so an element that matches
                    // it also has its Name copied.
                    var descriptor = args[i] as NamedDescriptor;

                    if (descriptor != null)
                    {
                        converted[i] = new AddInContracts.Models.NamedDescriptor
                        {
                            IsFolder = descriptor.IsFolder,
                            Path = descriptor.Path,
                            Name = descriptor.Name
                        };
                    }
                    else
                    {
                        var itemDescriptor = args[i] as ItemDescriptor;
                    
                        if (itemDescriptor != null)
                        {
                            converted[i] = new AddInContracts.Models.ItemDescriptor
                            {
                                IsFolder = itemDescriptor.IsFolder,
                                Path = itemDescriptor.Path
                            };
                        }
                        else
                        {
                            var davPath = args[i] as DavPath;
                            
                            if (davPath != null)
                            {
                                converted[i] = new AddInContracts.Models.DavPath
                                {
                                    Path = davPath.Path
                                };
                            }
                            else
                            {
                                // Values that are not model types, such as strings or numbers, are
                                // placed into the new array as the same object reference.
                                converted[i] = args[i];
                            }
                        }
                    }
                }
            }

            return converted;
        }
    }
}
