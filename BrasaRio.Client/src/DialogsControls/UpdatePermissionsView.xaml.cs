namespace BrasaRio.Client.DialogsControls
{
	public partial class UpdatePermissionsView
	{
		/// <summary>
		/// Has no logic of its own beyond loading its XAML.
		/// </summary>
		public UpdatePermissionsView()
		{
			InitializeComponent();
		}
	}
}
