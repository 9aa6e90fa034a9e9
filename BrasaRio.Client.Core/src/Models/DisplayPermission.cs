/*
 * Eight display permission states, implicit 0–7, including Default, InheritedFromParent and Mixed.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public enum DisplayPermission
    {
        NoAccess,
        ReadOnly,
        ReadWrite,
        ReadWriteDelete,
        Admin,
        Default,
        InheritedFromParent,
        Mixed
    }
}
