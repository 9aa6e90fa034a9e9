// Stand-in for System.AddIn.Contract.IContract: the base of every contract, with the lifetime tokens ContractHandle takes.
namespace System.AddIn.Contract
{
    public interface IContract
    {
        int AcquireLifetimeToken();

        void RevokeLifetimeToken(int token);
    }
}
