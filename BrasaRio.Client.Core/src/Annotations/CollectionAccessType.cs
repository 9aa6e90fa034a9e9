/*
 * Flags enum: UpdatedContent is 2|4 = 6, so it includes the ModifyExistingContent bit.
 */
using System;

namespace BrasaRio.Client.Core.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = ModifyExistingContent | 4
    }
}
