#region

using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using BrasaRio.Pipeline.AddInContracts.Display;
using BrasaRio.Pipeline.AddInContracts.Extensions;
using BrasaRio.Pipeline.AddInContracts.PluginResults;

#endregion

namespace BrasaRio.Pipeline.AddInContracts
{
    /// <summary>
    /// Kind of a plugin
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// Values are implicit (UI is 0 and MergeTags is 5); reordering or inserting members
        /// changes the numbers seen by plugins built earlier.
        /// </summary>
        UI,
        /// <summary>
        /// Its value is 1, fixed by its position in the list.
        /// </summary>
        Background,
        /// <summary>
        /// Compare and MergeTags match ICompareExtension and IMergeExtension.
        /// </summary>
        Compare,
        CustomFooter,
        UnpackEmail,
        /// <summary>
        /// MergeTags is last, so a new member added after it keeps the existing values.
        /// </summary>
        MergeTags
    }

    /// <summary>
    /// Interface of a plugin
    /// </summary>
    [AddInContract]
    public interface IPluginContract : IContract
    {
        /// <summary>
        /// Defines a plugin name that used
        /// 1) in the following call PluginApi.GetSettings
        /// 2) in PluginManagementForm to distinct plugins
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Defines a plugin type
        /// </summary>
        PluginType Type { get; }

        /// <summary>
        /// Plugin initialization
        /// Called once just after load
        /// </summary>
        void Initialize(IPluginApi api);

        /// <summary>
        /// When the bin-flag is not set, BrasaRio calls plugin functions of this interface to ask about supported display options and their captions.
        /// If one of the entries is turned on, right click on the files/folders folder in the explorer will supplied with another submenu of values.
        /// Toolbar buttons also can turned on/off (and captions changed) in plugins setting dialog
        /// </summary>
        DisplayOptions DisplayOptions { get; }

        /// <summary>
        /// Takes a single DisplayOptions flag, whose matching option type (for example IPanelOption
        /// for Panel) is returned as IOption.
        /// </summary>
        IOption FindDisplayOption(DisplayOptions displayOption);

        /// <summary>
        /// Checks preconditions
        /// </summary>
        /// <returns>Condition evaluation result</returns>
        bool CanRun(object[] args = null);

        /// <summary>
        /// Performs plugin operation
        /// </summary>
        /// <returns>Returns results of the assignemnt</returns>
        PluginResult Run(object[] args = null);

        /// <summary>
        /// Type specific extension of the plugin
        /// </summary>
        IExtension Extension { get; }
    }
}
