using System.Collections.Generic;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;


namespace BrasaRio.Services.Abstracts
{
    public interface IUploadCallback
    {
        ActionOnUncheckout ActionToAll { get; }

        bool SkipAllNotLocallyFoundFiles { get; }

        bool AskIfDoForLockedObject(ObjectDescriptor fileInUse, string fileName, bool checkIn);

        bool AskIfDiscardChanges(ObjectDescriptor changedDocument, IProgress progress);

        bool AskIfSetTags(ObjectDescriptor unchangedDocument);

        List<UpdateObjectTags> SetTags(List<ObjectDescriptor> documents, IProgress progress, CheckInPreparedResult preparedResult, bool firstCheckIn, bool diaplyApplyToAll, out bool applyToAll, List<ObjectDescriptor> initialDocuments = null);

        bool AskIfCheckInSearchedFile(ObjectDescriptor document);
    }
}
