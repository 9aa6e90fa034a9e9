using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using BrasaRio.Pipeline.HostViews;

namespace BrasaRio.Plugins.Tests
{
	/// <summary>
	/// The host's side of the pipeline, as the client's PluginManager does it, over the Pipeline
	/// folder this project's build lays out.
	/// </summary>
	static class PluginHost
	{
		static readonly Lazy<string> pipeline = new Lazy<string>(() =>
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
			AddInStore.Update(path);
			return path;
		});

		public static string Pipeline => pipeline.Value;

		public static AddInToken[] Tokens() => AddInStore.FindAddIns(typeof(IPluginHostView), Pipeline).ToArray();

		public static IPluginHostView Activate(string name, IPluginApi api = null)
		{
			var view = Tokens().Single(t => t.Name == name).Activate<IPluginHostView>(AddInSecurityLevel.FullTrust);
			view.Initialize(api);
			return view;
		}

		/// <summary>
		/// A host API answering only the calls named, by method name; any other call throws.
		/// </summary>
		public static IPluginApi Api(Dictionary<string, Func<object[], object>> answers) => (IPluginApi)new ApiProxy(answers).GetTransparentProxy();

		class ApiProxy : RealProxy
		{
			readonly Dictionary<string, Func<object[], object>> answers;

			public ApiProxy(Dictionary<string, Func<object[], object>> answers) : base(typeof(IPluginApi))
			{
				this.answers = answers;
			}

			public override IMessage Invoke(IMessage message)
			{
				var call = (IMethodCallMessage)message;
				return answers.TryGetValue(call.MethodName, out var answer)
					? new ReturnMessage(answer(call.Args), null, 0, call.LogicalCallContext, call)
					: new ReturnMessage(new NotSupportedException(call.MethodName), call);
			}
		}

		public static string TempFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "BrasaRio.Plugins.Tests", Guid.NewGuid().ToString());
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
