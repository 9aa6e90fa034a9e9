using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IViewsService
    {
        Task<List<ViewListItem>> List();

        Task<View> Load(string path);

        Task Save(View view);

        Task Remove(ObjectDescriptor item);
    }
}
