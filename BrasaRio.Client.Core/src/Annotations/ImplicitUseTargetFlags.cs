/*
 * Flags enum: Default equals Itself (1), while WithMembers is 1|2 = 3.
 */
using System;

namespace BrasaRio.Client.Core.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
