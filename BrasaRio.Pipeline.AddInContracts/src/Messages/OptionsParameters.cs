/*
 * Describes the choice dialog of IPluginApi.ShowChooseMessage, which returns one string picked
 * from OptionsList.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInContracts.Messages
{
    [Serializable]
    public class OptionsParameters
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public IList<string> OptionsList { get; set; }
    }
}
