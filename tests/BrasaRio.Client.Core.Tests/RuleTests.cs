using System;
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
		[Theory]
		[InlineData("f", "MY======")]
		[InlineData("foob", "MZXW6YQ=")]
		[InlineData("foobar", "MZXW6YTBOI======")]
		public void TotpSecretsAreBase32BothWays(string text, string padded)
		{
			var bytes = System.Text.Encoding.ASCII.GetBytes(text);
			Assert.Equal(padded, SecretEncodingHelper.Encode(bytes, true));
			Assert.Equal(padded.TrimEnd('='), SecretEncodingHelper.Encode(bytes, false));
			Assert.Equal(bytes, SecretEncodingHelper.Decode(padded.ToLowerInvariant()));
			Assert.Throws<FormatException>(() => SecretEncodingHelper.Decode("MZ1W"));
		}

		[Fact]
		public async Task EnteredTotpSecretMustDecodeToAtMostTwentyBytes()
		{
			await Connect();
			var editor = Get<EditUserViewModel>();
			editor.SelectedUser = new User { Login = "jane", ListGroups = new System.Collections.Generic.List<string>() };
			editor.TotpSecret = SecretEncodingHelper.Encode(new byte[20], false);
			Assert.False(editor.HasErrors);
			editor.TotpSecret = SecretEncodingHelper.Encode(new byte[21], false);
			Assert.Equal(CoreTerms.EditUser_Message_TotpSecretTooLong, editor.GetErrors("TotpSecret").Cast<string>().Single());
			editor.TotpSecret = "not base32!";
			Assert.Equal(CoreTerms.EditUser_Message_TotpSecretInvalid, editor.GetErrors(null).Cast<string>().Single());
		}

		[Theory]
		[InlineData("ann@example.com", true)]
		[InlineData("ann@example.com; bob@example.org,", true)]
		[InlineData("ann@example.com, bob", false)]
		[InlineData(" ; ", false)]
		public void RecipientListsHoldOnlyAddresses(string recipients, bool valid) => Assert.Equal(valid, MailValidationHelper.IsValidEmailList(recipients));

	}
}
