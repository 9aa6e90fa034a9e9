using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts.Administration
{
    public interface ILicenceService
    {
        Task<Licence> Load();

        Task Save(Licence licence);
    }
}
