/*
 * Reads, stores and removes credentials by target name; storing and removing each report their
 * outcome as a bool.
 */
namespace BrasaRio.Services.Abstracts
{
    public interface ICredentialHelper
    {
        string GetCredential(string target);

        bool SetCredentials(string target, string username, string password);

        bool RemoveCredentials(string target);
    }
}
