/*
 * A result that carries one string Value alongside Success and ErrorMessage.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class StringPluginResult : PluginResult
    {
        public string Value
        {
            get;
            set;
        }
    }
}
