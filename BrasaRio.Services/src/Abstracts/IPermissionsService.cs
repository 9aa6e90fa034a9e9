/*
 * Reads an object's permissions by path and writes a whole ObjectPermissions back.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models.Permissions;

namespace BrasaRio.Services.Abstracts
{
    public interface IPermissionsService
    {
        Task<ObjectPermissions> GetPermissions(string path);

        Task SetPermissions(ObjectPermissions newPermissions);
    }
}
