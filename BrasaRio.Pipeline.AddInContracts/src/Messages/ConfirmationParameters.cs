/*
 * Carries the title, message and both button captions for IPluginApi.ShowConfirmation, which
 * returns whether Confirm was clicked.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Messages
{
    [Serializable]
    public class ConfirmationParameters
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string ConfirmButtonText { get; set; }

        public string CancelButtonText { get; set; }
    }
}
