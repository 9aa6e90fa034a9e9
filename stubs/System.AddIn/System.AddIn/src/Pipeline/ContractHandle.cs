// Stand-in for System.AddIn.Pipeline.ContractHandle: holds a lifetime token on a contract until disposed.
using System.AddIn.Contract;

namespace System.AddIn.Pipeline
{
    public class ContractHandle : IDisposable
    {
        private int? token;

        public ContractHandle(IContract contract)
        {
            Contract = contract ?? throw new ArgumentNullException(nameof(contract));
            token = contract.AcquireLifetimeToken();
        }

        public IContract Contract { get; }

        /// <summary>
        /// There is no finalizer here, while System.AddIn's ContractHandle also revokes the token
        /// when it is finalized.
        /// </summary>
        public void Dispose()
        {
            if (token != null)
            {
                Contract.RevokeLifetimeToken(token.Value);
                token = null;
            }
        }
    }
}
