/*
 * Covers sign-in against a running server: how a wrong password and the admin's options are
 * handled, that a session ends on logout, that a stale nonce is renewed without a new login, and
 * that a user with TOTP enabled needs the current code.
 */
using System;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Exceptions;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRioServer;
using Xunit;

namespace BrasaRio.Server.Tests
{
	public class LoginTests : ServerTestBase
	{
		[Fact]
		public async Task LogInReadsTheUsersSettingsAndLogoutEndsTheSession()
		{
			// A wrong password gives an unsuccessful result rather than an exception.
			Assert.False((await Client("admin", "wrong").Options()).Success);
			var client = Client();
			var options = await client.Options();
			Assert.True(options.Success);
			Assert.Equal("admin", options.UserName);
			Assert.True(options.UserIsAdmin);
			Assert.True(options.SharingAllowed);
			Assert.True(options.AllowBatchOperations);
			Assert.True(await client.Logout());
			// After logout the same client throws on its next call instead of signing in again.
			await Assert.ThrowsAsync<ServerLogoutException>(() => client.Options());
		}

		[Fact]
		public async Task AStaleNonceIsRenewedWithoutLoggingOut()
		{
			var client = await LoggedIn();
			// Nonces now expire after 300 ms. The 600 ms wait makes the client's nonce stale, and
			// the next call must still succeed.
			Server.NonceLifetime = TimeSpan.FromMilliseconds(300);
			await Task.Delay(600);
			Assert.True((await client.Options()).Success);
		}

		[Fact]
		public async Task ATotpUserNeedsTheCurrentCode()
		{
			const string secret = "JBFHX9CSUMMI2IFV";
			var admin = await LoggedIn();
			Assert.True((await admin.CreateUser(null, new UserInformation { Login = "ann", Password = "pw", TotpEnabled = true, TotpSecret = secret })).Success);
			var refused = await Client("ann", "pw").Options();
			Assert.False(refused.Success);
			// The refusal tells the client that a TOTP code is needed, not just that the password
			// failed.
			Assert.True(refused.AuthenticateTotp);
			var code = Totp.Code(secret, DateTime.UtcNow);
			// Picks one of two fixed codes that is sure to differ from the current one, so this
			// attempt must fail.
			Assert.False((await Client("ann", "pw").Options(null, code == "123456" ? "654321" : "123456")).Success);
			Assert.True((await Client("ann", "pw").Options(null, code)).Success);
		}
	}
}
