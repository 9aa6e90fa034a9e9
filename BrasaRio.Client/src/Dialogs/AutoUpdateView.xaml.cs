/*
 * Shows the update dialog's embedded web browser and puts it into silent mode after every
 * navigation. SetSilent asks the loaded document's COM service provider for the browser's
 * automation object, then sets that object's Silent property through late-bound dispatch.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Navigation;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for AutoUpdateView.
    /// </summary>    
    [UsedImplicitly]
    public partial class AutoUpdateView : BaseDialogWindow
    {
        public AutoUpdateView()
        {
            InitializeComponent();
            Browser.Navigated += Browser_Navigated;
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            SetSilent();
        }

        private void SetSilent()
        {
            // Before a document loads, or if the document lacks this interface, the cast gives
            // null and nothing changes.
            var sp = Browser.Document as IOleServiceProvider;
            if (sp != default(IOleServiceProvider))
            {
                var IID_IWebBrowserApp = new System.Guid("0002DF05-0000-0000-C000-000000000046");
                var IID_IWebBrowser2 = new System.Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out object webBrowser);
                // PreserveSig makes QueryService return its status code instead of throwing, so
                // the null-conditional call goes ahead only when an object came back.
                webBrowser?.GetType().InvokeMember(
                    "Silent",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty,
                    null,
                    webBrowser,
                    new object[] {true});
            }
        }        

        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref System.Guid guidService, [In] ref System.Guid riid,
                [Out][MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}
