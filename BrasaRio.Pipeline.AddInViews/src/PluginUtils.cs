/*
 * Returns the folder of the assembly that calls AssemblyDirectory, decoding the path of its code
 * base URI before taking the directory.
 */
using System;
using System.IO;
using System.Reflection;
using BrasaRio.Utils;

namespace BrasaRio.Pipeline.AddInViews
{
    public static class PluginUtils
    {
        public static string AssemblyDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetCallingAssembly().CodeBase);
            return Path.GetDirectoryName(EncodingHelper.DecodeString(uri.Path));
        }
    }
}
