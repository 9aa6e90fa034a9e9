/*
 * Kinds of plugin, from UI and background to specific extension roles.
 */
namespace BrasaRio.Pipeline.AddInViews
{
    public enum PluginType
    {
        UI,
        Background,
        Compare,
        CustomFooter,
        UnpackEmail,
        MergeTags,
    }
}
