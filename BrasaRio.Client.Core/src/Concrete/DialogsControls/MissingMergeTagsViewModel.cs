/*
 * Holds the names of requested merge tags that do not exist, set by the constructor for the
 * missing-tags view; the message, close handler and commands are left for callers to assign.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class MissingMergeTagsViewModel
    {
        public EventHandler Close;
        public string MessageText { get; set; }
        
        public List<string> NotExistingTagsValues { get; set; }
        public ICommand AddCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ContinueCommand { get; set; }
        
        public MissingMergeTagsViewModel(List<string> tagsIds)
        {
            NotExistingTagsValues = tagsIds;
        }
    }
}
