// Stand-in of MahApps.Metro.IconPacks' Material Light icons for building and running the BrasaRio client
// without the vendor's library: the kinds the client uses, each a simple shape of the stand-in's own.
using System.Collections.Generic;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialLightKind
    {
        File,
        Folder,
        Link,
        MessageText,
        Monitor,
        Star
    }

    public class PackIconMaterialLight : PackIconBase<PackIconMaterialLightKind>
    {
        private static readonly Dictionary<PackIconMaterialLightKind, string> paths = new Dictionary<PackIconMaterialLightKind, string>
        {
            [PackIconMaterialLightKind.File] = "M5,2 H14 L19,7 V22 H5 Z",
            [PackIconMaterialLightKind.Folder] = "M2,5 H9 L11,7 H22 V20 H2 Z",
            [PackIconMaterialLightKind.Link] = "M2,10 H10 V14 H2 Z M14,10 H22 V14 H14 Z M7,11 H17 V13 H7 Z",
            [PackIconMaterialLightKind.MessageText] = "M2,3 H22 V17 H7 L2,22 Z",
            [PackIconMaterialLightKind.Monitor] = "M2,4 H22 V16 H2 Z M11,16 H13 V19 H11 Z M7,19 H17 V21 H7 Z",
            [PackIconMaterialLightKind.Star] = "M12,2 L15,9 L22,9.5 L16.5,14 L18.5,21 L12,17 L5.5,21 L7.5,14 L2,9.5 L9,9 Z"
        };

        public PackIconMaterialLight()
            : base(paths)
        {
        }
    }
}
