/*
 * The title, message and choice list passed to IPluginApi.ShowChooseMessage, which returns a
 * string.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.HostViews.Messages
{
    [Serializable]
    public class OptionsParameters
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public IList<string> OptionsList { get; set; }
    }
}
