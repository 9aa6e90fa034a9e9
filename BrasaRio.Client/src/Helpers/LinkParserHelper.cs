/*
 * Breaks a shared link into what is needed to open it: the server host, the startup path and the
 * matching saved connection. It also checks whether that path is accessible or is an admin folder.
 * Links with ?id= are resolved to a path through the folders service; other links use the URI's
 * local path. A missing connection or an inaccessible path shows an information dialog and returns
 * null or false.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Newtonsoft.Json;
using Serilog;

namespace BrasaRio.Client.Helpers;

public class LinkParserHelper
{
	private readonly IConnectionsService connectionsService;

	private readonly Lazy<IDialogsService> dialogsService;

	private readonly IFoldersService foldersService;

	public LinkParserHelper(IConnectionsService connectionsService, Lazy<IDialogsService> dialogsService, IFoldersService foldersService)
	{
		this.connectionsService = connectionsService;
		this.dialogsService = dialogsService;
		this.foldersService = foldersService;
	}

	public string GetStartUpServer(string link)
	{
		try
		{
			return new Uri(link).Host;
		}
		catch (Exception)
		{
			int num = link.IndexOf("//", StringComparison.Ordinal) + 2;
			if (num > 1 && num < link.Length - 1)
			{
				string text = link.Substring(num);
				int slashIndex = text.IndexOf("/", StringComparison.Ordinal);
				if (slashIndex > -1)
				{
					return text.Substring(0, slashIndex);
				}
			}
		}
		return string.Empty;
	}

	public async Task<string> GetStartUpPath(string link)
	{
		if (link.Contains("?id="))
		{
			// The id is everything after "?id=", trimmed. The num < Length - 1 test requires at
			// least two characters after the marker.
			int num = link.IndexOf("?id=", StringComparison.Ordinal) + 4;
			if (num > 4 && num < link.Length - 1)
			{
				string id = link.Substring(num).Trim();
				try
				{
					return WebUtility.UrlDecode(await foldersService.GetPathFromGuid(id));
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}
		// Links without a usable id fall back to the URI's local path; this throws for strings Uri
		// cannot parse.
		return new Uri(link).LocalPath;
	}

	public async Task<Guid?> ConnectionFromLink(string link)
	{
		try
		{
			string serverName = GetStartUpServer(link);
			ConnectionOptions connection = await connectionsService.GetByServer(serverName);
			if (connection == null)
			{
				dialogsService.Value.Information(new InformationParameters
				{
					Text = "The item referenced cannot be found. Please consult with the user who created the link",
					Title = "Problem connecting server"
				});
				return null;
			}
			return connection.Id;
		}
		catch (Exception ex)
		{
			Log.Logger.Error(ex, "Failed Parse Link");
			return null;
		}
	}

	public async Task<bool> VerifyPath(string startUpPath)
	{
		if (!string.IsNullOrEmpty(startUpPath))
		{
			ObjectDescriptor navigateTo = new ObjectDescriptor
			{
				Path = new WebDavClient.Models.DavPath(startUpPath)
			};
			if (await foldersService.FolderIsAccessible(navigateTo))
			{
				return true;
			}
		}
		dialogsService.Value.Information(new InformationParameters
		{
			Text = "The item referenced cannot be found. Please consult with the user who created the link",
			Title = "Problem accessing item"
		});
		return false;
	}

	public async Task<bool> IsPathAdminFolder(string startUpPath)
	{
		ObjectDescriptor navigateTo = new ObjectDescriptor
		{
			Path = new WebDavClient.Models.DavPath(startUpPath)
		};
		// The && short-circuits, so FolderIsAdmin is queried only when the descriptor is not a
		// Document.
		return navigateTo.Type != ObjectType.Document && await foldersService.FolderIsAdmin(navigateTo);
	}
}
