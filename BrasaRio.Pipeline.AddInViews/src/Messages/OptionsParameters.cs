/*
 * Serializable settings for a choice dialog: the title, the message and the list of options
 * offered.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInViews.Messages
{
    [Serializable]
    public class OptionsParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IList<string> OptionsList { get; set; }
    }
}
