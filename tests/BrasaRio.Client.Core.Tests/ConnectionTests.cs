using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	/// <summary>
	/// Log-in as the connection dialog runs it (ConnectionHelper); the dialog itself (ConnectionDetailsViewModel) subscribes
	/// through ObserveOnDispatcher in its constructor, which Mono's WindowsBase does not implement.
	/// </summary>
	public class ConnectionTests : CoreTestBase
	{
		[Fact]
		public async Task ConnectAnnouncesTheConnectionAndDisconnectEndsIt()
		{
			var announced = new List<bool>();
			Get<IMessageHub>().Messages<ConnectionChanged>().Subscribe(e => announced.Add(e.IsConnected));
			var options = Options(password: "wrong");
			await Assert.ThrowsAnyAsync<Exception>(() => Get<ConnectionHelper>().Connect(options, CancellationToken.None));
			Assert.Empty(announced);

			await Connect();
			Assert.Equal(new[] { true }, announced);
			Assert.Equal("admin", Get<IContext>().UserName);

			await Get<ConnectionHelper>().Disconnect();
			Assert.Equal(new[] { true, false }, announced);
			Assert.False(Get<IContext>().IsConnected);
		}
	}
}
