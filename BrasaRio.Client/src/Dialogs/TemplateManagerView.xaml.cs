using System;
using System.Windows.Controls;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Client.Helpers.DragDropFrameworkData;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs;

/// <summary>
/// Interaction logic for TemplateManagerView.xaml
/// </summary>
[UsedImplicitly]
public partial class TemplateManagerView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TemplateManagerView"/> class.
    /// </summary>
    public TemplateManagerView()
    {
        InitializeComponent();
        // Set after InitializeComponent so a resize grip is always shown, whatever the XAML says.
        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        // A template item dropped on another is copied into it.
        DragDropHelper.AddDataProvider(TemplateTree, new TreeViewIDataProvider<TreeView, TreeViewItem>("TemplateTreeItem"));
        DragDropHelper.AddDataConsumer(TemplateTree, new TreeViewDataConsumer<TreeView, TreeViewItem>(new[] { "TemplateTreeItem" }));
    }

    private void TemplateManagerView_OnSourceInitialized(object sender, EventArgs e)
    {
    }
}
