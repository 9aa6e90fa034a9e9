/*
 * Describes an option choice with a title, a message and a list of options; Result is a separate
 * settable string.
 */
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models
{
    public class ChooseOptionParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> OptionsList { get; set; }
        public string Result { get; set; }
    }
}
