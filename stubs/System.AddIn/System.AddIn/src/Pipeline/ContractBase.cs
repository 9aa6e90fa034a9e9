// Stand-in for System.AddIn.Pipeline.ContractBase: the IContract base of the adapters, counting lifetime tokens.
using System.AddIn.Contract;
using System.Collections.Generic;

namespace System.AddIn.Pipeline
{
    /// <summary>
    /// Unlike System.AddIn's ContractBase, this has no QueryContract and no Remote Equals, ToString
    /// or hash members.
    /// </summary>
    public class ContractBase : MarshalByRefObject, IContract
    {
        private readonly List<int> lifetimeTokens = new List<int>();
        private int lastToken;

        public int AcquireLifetimeToken()
        {
            lock (lifetimeTokens)
            {
                lifetimeTokens.Add(++lastToken);
                return lastToken;
            }
        }

        public void RevokeLifetimeToken(int token)
        {
            lock (lifetimeTokens)
            {
                if (!lifetimeTokens.Remove(token))
                {
                    throw new InvalidOperationException("Unknown lifetime token " + token);
                }
            }
        }
    }
}
