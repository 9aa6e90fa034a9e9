/*
 * Looks up help links by name in a help.json file that is read once and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class HelpHelper
	{
		private readonly IFileSystemHelper fileSystemHelper;

		private const string helpFile = "help.json";

		private List<HelpLink> helpLinks;

		public HelpHelper(IFileSystemHelper fileSystemHelper)
		{
			this.fileSystemHelper = fileSystemHelper;
		}

		public string GetHelpLink(string helpNamespace)
		{
			try
			{
				// The list loads on the first call only. A failed load leaves it null, so the next
				// call tries again.
				if (helpLinks == null)
				{
					using (Stream stream = fileSystemHelper.LoadFile("help.json"))
					{
						using (StreamReader streamReader = new StreamReader(stream))
						{
							using (JsonTextReader textReader = new JsonTextReader(streamReader))
							{
								// StringEnumConverter reads enum fields in the file from their
								// names.
								JsonSerializer ser = new JsonSerializer
								{
									Converters = { new StringEnumConverter() }
								};
								helpLinks = ser.Deserialize<List<HelpLink>>(textReader);
							}
						}
					}
				}
				// Returns null when no entry matches the name; with duplicate names the first
				// entry wins.
				return helpLinks.Find((HelpLink hl) => hl.Name == helpNamespace)?.Link;
			}
			catch (Exception e)
			{
				// Any failure is logged and returns null instead of throwing.
				Log.Error(e.Message);
				return null;
			}
		}
	}
}
