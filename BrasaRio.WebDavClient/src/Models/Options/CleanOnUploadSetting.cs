/*
 * Three clean-on-upload choices. User is 0, so an unset value reads as User.
 */
namespace BrasaRio.WebDavClient.Models.Options
{
    public enum CleanOnUploadSetting
    {
        User,
        Yes,
        No
    }
}
