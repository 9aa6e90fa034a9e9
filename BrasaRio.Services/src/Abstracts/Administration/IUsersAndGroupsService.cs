using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models.UsersAndGroups;

namespace BrasaRio.Services.Abstracts.Administration
{
    public interface IUsersAndGroupsService
    {
        Task<Group> LoadGroup(string group);

        Task SaveGroup(Group group);

        Task DeleteGroup(string id);




        Task<User> LoadUser(string user);

        Task SaveUser(User user);

        Task DeleteUser(string user);

        Task ResetUser(string user);

        Task SendEmailQRCode(string user);




        Task<List<Group>> List();

        Task<List<string>> AllUsers();

        Task<List<string>> AllGroups();
    }
}
