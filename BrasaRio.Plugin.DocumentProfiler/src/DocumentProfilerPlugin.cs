namespace BrasaRio.Plugin.DocumentProfiler
{
   using System;
   using System.AddIn;
   using System.IO;
   using System.Windows;

   using Pipeline.AddInViews;
   using Pipeline.AddInViews.Display;
   using Pipeline.AddInViews.Extensions;
   using Pipeline.AddInViews.PluginResults;

   using PanelUI;

   /// <summary>
   /// Side panel that edits the tags of the selected document and steps through the documents of
   /// its folder.
   /// </summary>
   [AddIn("Document Profiler")]
   public class DocumentProfilerPlugin : IPluginView, IToolbarOption, IPanelOption
   {
      private const string PluginName = "Document Profiler";

      private IPluginApi pluginApi;

      public string Name => PluginName;

      public PluginType Type => PluginType.UI;

      public DisplayOptions DisplayOptions => DisplayOptions.Panel | DisplayOptions.Toolbar;

      public IExtension Extension => null;

      public void Initialize(IPluginApi api)
      {
         pluginApi = api;
      }

      public IOption FindDisplayOption(DisplayOptions option)
      {
         return DisplayOptions.HasFlag(option) ? this : null;
      }

      /// <summary>
      /// The panel profiles the first selected item, so it opens only when that is a document.
      /// </summary>
      public bool CanRun(object[] args = null)
      {
         var selected = pluginApi?.SelectedItems();
         return selected != null && selected.Count > 0 && !selected[0].IsFolder;
      }

      /// <summary>
      /// The host shows this plugin as a panel through GetPanel, so Run is never expected to be
      /// called.
      /// </summary>
      public PluginResult Run(object[] args = null)
      {
         throw new NotSupportedException();
      }

      public string Id => "DocumentProfilerPlugin";

      public string ButtonText => "Profile";

      public string IconPath => Path.Combine(PluginUtils.AssemblyDirectory(), "profiler.png");

      public string Tooltip => PluginName;

      public double DesiredWidth => 400;

      /// <summary>
      /// Each call builds a new view and view model for the current selection.
      /// </summary>
      public FrameworkElement GetPanel()
      {
         return new DocumentProfilerPanelView
         {
            DataContext = new DocumentProfilerPanelViewModel(pluginApi)
         };
      }
   }
}
