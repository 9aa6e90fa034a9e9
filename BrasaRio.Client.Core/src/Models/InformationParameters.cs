/*
 * Title, text and button label for an information message, plus a close callback.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class InformationParameters
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string ButtonText { get; set; }
        public Action CloseAction { get; set; }
    }
}
