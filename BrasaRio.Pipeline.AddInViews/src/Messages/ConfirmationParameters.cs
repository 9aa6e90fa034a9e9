/*
 * Serializable settings for a confirmation dialog: the title, the message, and the texts of the
 * confirm and cancel buttons.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Messages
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
