// Stand-in of WPF's System.Windows.FrameworkElement (a UI kit Mono lacks), type only: the plug-ins' option members
// return it, so their classes load; no element is ever made or shown with it.
namespace System.Windows
{
	public class FrameworkElement
	{
	}
}
