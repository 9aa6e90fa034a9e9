// Stand-in for System.AddIn.Hosting.AddInController: found from an activated host view; Shutdown releases the add-in's contract.
using System.AddIn.Pipeline;
using System.Runtime.CompilerServices;

namespace System.AddIn.Hosting
{
    public sealed class AddInController
    {
        private static readonly ConditionalWeakTable<object, AddInController> controllers = new ConditionalWeakTable<object, AddInController>();

        private readonly object hostView;
        private readonly ContractHandle contractHandle;

        private AddInController(object hostView, ContractHandle contractHandle)
        {
            this.hostView = hostView;
            this.contractHandle = contractHandle;
        }

        internal static void Register(object hostView, ContractHandle contractHandle)
        {
            controllers.Add(hostView, new AddInController(hostView, contractHandle));
        }

        public static AddInController GetAddInController(object addIn)
        {
            if (addIn == null || !controllers.TryGetValue(addIn, out var controller))
            {
                throw new ArgumentException("The object is not an activated add-in's host view.", nameof(addIn));
            }

            return controller;
        }

        public void Shutdown()
        {
            // Only the contract is released here, whereas System.AddIn's Shutdown also unloads the
            // add-in's AppDomain or process when no other add-in runs in it.
            contractHandle.Dispose();
            controllers.Remove(hostView);
        }
    }
}
