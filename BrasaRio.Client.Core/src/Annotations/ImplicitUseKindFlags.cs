/*
 * Flags enum of use kinds; Default is 1|2|4 = 7, so it excludes
 * InstantiatedNoFixedConstructorSignature (8).
 */
using System;

namespace BrasaRio.Client.Core.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
