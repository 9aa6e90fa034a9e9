/*
 * Receives the outcome of file operations: a count of successes, each exception with its object
 * and a bool reply, and a closing call.
 */
using System;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IFileOperationCallback
    {
        void HandleSuccess(int numberOfFiles = 1);

        bool HandleException(Exception e, ObjectDescriptor objectDescriptor);

        void FinalizeOperation();

        void FinalizeOperation(bool displayDialog);
    }
}
