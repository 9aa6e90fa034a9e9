// Stand-in for System.AddIn.Pipeline.FrameworkElementAdapters (WPF): with add-ins in the host's AppDomain the element
// itself crosses the pipeline inside the contract; no window handle is made.
using System.AddIn.Contract;
using System.Windows;

namespace System.AddIn.Pipeline
{
    public static class FrameworkElementAdapters
    {
        public static INativeHandleContract ViewToContractAdapter(FrameworkElement root)
        {
            return new ElementContract(root);
        }

        public static FrameworkElement ContractToViewAdapter(INativeHandleContract nativeHandleContract)
        {
            return ((ElementContract)nativeHandleContract).Element;
        }

        private class ElementContract : ContractBase, INativeHandleContract
        {
            public ElementContract(FrameworkElement element)
            {
                Element = element;
            }

            public FrameworkElement Element { get; }
        }
    }
}
