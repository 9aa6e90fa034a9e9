using System.Windows;

namespace BrasaRio.Client
{
	/// <summary>
	/// The application: its resources create the Bootstrapper, which configures the container and
	/// opens the shell when the application starts.
	/// </summary>
	public partial class App : Application
	{
	}
}
