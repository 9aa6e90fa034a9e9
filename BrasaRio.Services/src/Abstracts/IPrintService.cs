/*
 * Prints a list of server documents while reporting progress through IProgress.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IPrintService
    {
        Task Print(List<ObjectDescriptor> documents, IProgress progress);
    }
}
