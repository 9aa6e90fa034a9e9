// Stand-in for System.AddIn.Hosting.AddInToken: one add-in with the pipeline found for it; Activate builds the chain in the host's AppDomain.
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.IO;
using System.Reflection;

namespace System.AddIn.Hosting
{
    public sealed class AddInToken
    {
        private readonly Segment addIn, view, addInAdapter, contract, hostAdapter;

        internal AddInToken(Segment addIn, Segment view, Segment addInAdapter, Segment contract, Segment hostAdapter)
        {
            this.addIn = addIn;
            this.view = view;
            this.addInAdapter = addInAdapter;
            this.contract = contract;
            this.hostAdapter = hostAdapter;
        }

        public string Name => addIn.Name;

        public string AddInFullName => addIn.TypeName;

        public AssemblyName AssemblyName => AssemblyName.GetAssemblyName(addIn.AssemblyPath);

        /// <summary>
        /// trustLevel is ignored here; System.AddIn's Activate with a security level instead
        /// creates a new AppDomain granted that trust level.
        /// </summary>
        public T Activate<T>(AddInSecurityLevel trustLevel)
        {
            // The segments' folders are searched for the assemblies they reference.
            foreach (var segment in new[] { view, contract, addInAdapter, hostAdapter, addIn })
            {
                Segment.AddProbeFolder(Path.GetDirectoryName(segment.AssemblyPath));
            }

            var viewType = view.LoadType();
            var contractType = contract.LoadType();
            var addInObject = Activator.CreateInstance(addIn.LoadType());
            var addInContract = (IContract)addInAdapter.LoadType().GetConstructor(new[] { viewType }).Invoke(new[] { addInObject });
            var hostView = (T)hostAdapter.LoadType().GetConstructor(new[] { contractType }).Invoke(new object[] { addInContract });

            AddInController.Register(hostView, new ContractHandle(addInContract));
            return hostView;
        }
    }
}
