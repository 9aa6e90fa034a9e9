/*
 * Backs a three-button choice dialog whose labels come from the option list in the parameters.
 * Each button closes the dialog and then writes its own label into the parameters' Result, which
 * is how the caller learns the choice.
 */
using System.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class ChooseOptionViewModel : BaseDialogViewModel
        {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Option1ButtonText { get; set; }
        public string Option2ButtonText { get; set; }
        public string CancelButtontext { get; set; }
        public ICommand Option1Command { get; }
        public ICommand Option2Command { get; }
        public ICommand CancelCommand { get; }

        public ChooseOptionViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, ChooseOptionParameters parameters)
            {
            Title = parameters.Title;
            Message = parameters.Message;
            // The list needs at least two entries, or First() or the indexer throws. Buttons take
            // the first, second and last entries, so ["Replace","Keep both","Cancel"] fills them
            // in order. With exactly two entries, the second option and cancel share one label.
            Option1ButtonText = parameters.OptionsList.First();
            Option2ButtonText = parameters.OptionsList[1];
            CancelButtontext = parameters.OptionsList.Last();

            Option1Command = commandProvider.CreateRelayCommand(a =>
            {
                dialogsService.CloseDialog(this);
                // Result is the button text itself, so callers compare against the labels they
                // passed in.
                parameters.Result = Option1ButtonText;
            });

            Option2Command = commandProvider.CreateRelayCommand(a =>
            {
                dialogsService.CloseDialog(this);
                parameters.Result = Option2ButtonText;
            });

            CancelCommand = commandProvider.CreateRelayCommand(a =>
            {
                dialogsService.CloseDialog(this);
                parameters.Result = CancelButtontext;
            });
            }
        }
    }
