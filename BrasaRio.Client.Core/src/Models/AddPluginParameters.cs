/*
 * Carries callbacks for an add-plugin prompt: OnAdd receives a string, OnCancel receives nothing.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class AddPluginParameters
    {
        public Action<string> OnAdd { get; set; }
        public Action OnCancel { get; set; }
    }
}
