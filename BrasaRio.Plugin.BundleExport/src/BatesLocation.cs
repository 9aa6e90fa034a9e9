/*
 * Six placements: left, center or right in header or footer.
 */
namespace BrasaRio.Plugin.BundleExport
{
    public enum BatesLocation
    {
        HeaderLeft = 0,
        HeaderCenter,
        HeaderRight,
        FooterLeft,
        FooterCenter,
        FooterRight,
    }
}
