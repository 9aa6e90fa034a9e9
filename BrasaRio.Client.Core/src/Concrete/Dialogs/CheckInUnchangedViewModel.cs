/*
 * Backs the prompt shown when a checked-out file is checked in without changes. It offers undoing
 * the checkout or going on to set tags, and a flag applies the choice to every unchanged file.
 * Each button closes the dialog and then invokes the matching optional callback with that flag.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class CheckInUnchangedViewModel : BaseDialogViewModel
        {
        public string FileName { get; }
        public bool ForAllUnchangedFiles { get; set; }
        public string Text { get; }
        public string ForAllUnchangedDescription { get; }
        public ICommand UndoCheckout { get; }
        public ICommand SetTags { get; }

        public CheckInUnchangedViewModel(ICommandProvider commandProvider, IDialogsService dialogsService, CheckInUnchangedParameters parameters)
            {
            FileName = parameters.FileName;
            // Starts unchecked, so by default the choice covers only this file.
            ForAllUnchangedFiles = false;
            Text = string.Format(CoreTerms.CheckInUnchanged_Message_FileHasNotChanged, parameters.FileName);
            ForAllUnchangedDescription = CoreTerms.CheckInUnchanged_Button_DoThisForAllUnchangedFiles;

            UndoCheckout = commandProvider.CreateRelayCommand(o =>
            {
                    // Closes first and then runs the callback, so any dialog the callback opens is
                    // not stacked on this one.
                    dialogsService.CloseDialog(this);
                    parameters.UndoCheckout?.Invoke(ForAllUnchangedFiles);
                });

            SetTags = commandProvider.CreateRelayCommand(o =>
            {
                    dialogsService.CloseDialog(this);
                    parameters.SetTags?.Invoke(ForAllUnchangedFiles);
                });
            }
        }
    }
