// Stand-in of Caliburn.Micro's AssemblySource (WPF platform part) for building and running the BrasaRio
// client without the unserved Caliburn.Micro package: the assemblies searched for views.
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }
}
