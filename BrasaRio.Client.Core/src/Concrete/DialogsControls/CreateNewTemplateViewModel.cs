/*
 * Holds the state of a create-template form: the name typed for the new template, the chosen
 * existing template and the list of templates to choose from. Each setter stores its value and
 * raises a change notification. The list starts empty rather than null, so bindings have a
 * collection before any caller assigns one.
 */
using System.Collections.Generic;

using BrasaRio.Client.Core.Concrete.Base;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class CreateNewTemplateViewModel : BaseViewModel
    {
        private List<string> templatesList;
        private string currentTemplate;
        private string templateName;

        public string TemplateName
        {
            get => templateName;
            set
            {
                templateName = value;
                OnNotifyPropertyChanged();
            }
        }

        public string CurrentTemplate
        {
            get => currentTemplate;
            set
            {
                currentTemplate = value;
                OnNotifyPropertyChanged();
            }
        }

        public List<string> TemplatesList
        {
            get => templatesList;
            set
            {
                templatesList = value;
                OnNotifyPropertyChanged();
            }
        }

        public CreateNewTemplateViewModel()
        {
            TemplatesList = new List<string>();
        }
    }
}
