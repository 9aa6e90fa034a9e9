using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    /// <summary>
    /// View model for errors by merge mag validation
    /// </summary>
    public class ErrorsMergeTagsViewModel
    {
        /// <summary>
        /// Raised by the view to close the dialog; no code here invokes it.
        /// </summary>
        public EventHandler Close;

        /// <summary>
        /// The issue list is held by reference, so later changes by the caller show through.
        /// </summary>
        public ErrorsMergeTagsViewModel(List<string> issues)
        {
            Issues = issues;
        }

        /// <summary>
        /// Gets or sets the text of message
        /// </summary>
        public string MessageText { get; set; }

        /// <summary>
        /// Gets or sets list with issues
        /// </summary>
        public List<string> Issues { get; set; }

        /// <summary>
        /// Gets or sets Add command
        /// </summary>
        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Gets or sets Back command
        /// </summary>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Gets or sets Continue command
        /// </summary>
        public ICommand ContinueCommand { get; set; }
    }
}
