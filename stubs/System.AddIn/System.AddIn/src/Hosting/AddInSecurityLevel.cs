// Stand-in for System.AddIn.Hosting.AddInSecurityLevel: kept on the token; the stand-in runs every add-in in the host's AppDomain.
namespace System.AddIn.Hosting
{
    public enum AddInSecurityLevel
    {
        Internet,
        Intranet,
        FullTrust,
        Host
    }
}
