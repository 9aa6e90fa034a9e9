using System.Threading.Tasks;
using BrasaRio.Services.Models.Administration.Email;

namespace BrasaRio.Services.Abstracts.Administration
{
    public interface IEmailConfigurationService
    {
        Task<EmailConfiguration> Load();

        Task Save(EmailConfiguration configuration);

        Task Test(EmailConfiguration configuration);
    }
}
