// Stand-in of MahApps.Metro.IconPacks' Material icons for building and running the BrasaRio client without
// the vendor's library: the kinds the client uses, each a simple shape of the stand-in's own.
using System.Collections.Generic;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        Cancel,
        CheckBold,
        ExclamationThick,
        Pause,
        Play,
        VideoOff
    }

    public class PackIconMaterial : PackIconBase<PackIconMaterialKind>
    {
        private static readonly Dictionary<PackIconMaterialKind, string> paths = new Dictionary<PackIconMaterialKind, string>
        {
            [PackIconMaterialKind.Cancel] = "M12,2 A10,10 0 1 0 12.01,2 Z M12,5 A7,7 0 1 1 11.99,5 Z M6,7.5 L7.5,6 L18,16.5 L16.5,18 Z",
            [PackIconMaterialKind.CheckBold] = "M3,13 L6,10 L9,13 L18,4 L21,7 L9,19 Z",
            [PackIconMaterialKind.ExclamationThick] = "M10,3 H14 V15 H10 Z M10,17 H14 V21 H10 Z",
            [PackIconMaterialKind.Pause] = "M6,5 H10 V19 H6 Z M14,5 H18 V19 H14 Z",
            [PackIconMaterialKind.Play] = "M8,5 V19 L19,12 Z",
            [PackIconMaterialKind.VideoOff] = "M3,7 H15 V17 H3 Z M15,10 L21,7 V17 L15,14 Z M2,3.5 L3.5,2 L22,20.5 L20.5,22 Z"
        };

        public PackIconMaterial()
            : base(paths)
        {
        }
    }
}
