/*
 * Checks the user editor's TOTP secret validation: an encoded 20-byte secret passes, 21 bytes
 * gives the too-long message, and text that does not decode gives the invalid message.
 */
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Models.UsersAndGroups;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class RuleTests : CoreTestBase
	{
		[Fact]
		public async Task EnteredTotpSecretMustDecodeToAtMostTwentyBytes()
		{
			await Connect();
			var editor = Get<EditUserViewModel>();
			editor.SelectedUser = new User { Login = "jane", ListGroups = new System.Collections.Generic.List<string>() };
			// Only the length matters in this check: 20 bytes is the largest accepted size.
			editor.TotpSecret = SecretEncodingHelper.Encode(new byte[20], false);
			Assert.False(editor.HasErrors);
			editor.TotpSecret = SecretEncodingHelper.Encode(new byte[21], false);
			Assert.Equal(CoreTerms.EditUser_Message_TotpSecretTooLong, editor.GetErrors("TotpSecret").Cast<string>().Single());
			editor.TotpSecret = "not base32!";
			// Single shows the earlier too-long error no longer appears beside the new one.
			Assert.Equal(CoreTerms.EditUser_Message_TotpSecretInvalid, editor.GetErrors(null).Cast<string>().Single());
		}
	}
}
