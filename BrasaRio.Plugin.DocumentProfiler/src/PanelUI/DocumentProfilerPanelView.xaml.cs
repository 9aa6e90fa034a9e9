namespace BrasaRio.Plugin.DocumentProfiler.PanelUI
{
   using System.Windows.Controls;

   /// <summary>
   /// Interaction logic for DocumentProfilerPanelView.xaml; expects a DocumentProfilerPanelViewModel
   /// as its DataContext.
   /// </summary>
   public partial class DocumentProfilerPanelView : UserControl
   {
      public DocumentProfilerPanelView()
      {
         InitializeComponent();
      }
   }
}
