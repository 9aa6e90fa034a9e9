/*
 * Configures a confirmation prompt: title, body text, editable text, labels for the confirm and
 * close buttons, an object descriptor, and confirm and cancel callbacks.
 */
using System;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class ConfirmationParameters
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string TextEdit { get; set; }
        public string ButtonText { get; set; }
        public string ButtonCloseText { get; set; }
        public ObjectDescriptor ObjectToAdd { get; set; }
        public Action ConfirmCallback { get; set; }
        public Action CancelCallback { get; set; }
    }
}
