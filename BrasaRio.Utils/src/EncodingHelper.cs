/*
 * Converts paths and strings to and from percent-encoded form, and checks or repairs names against
 * invalid file-name characters. The path methods split on '/' and work on each segment, so
 * separators survive encoding and checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace BrasaRio.Utils
{
	public static class EncodingHelper
	{
		/// <summary>
		/// Each segment is escaped on its own, so '/' stays literal: "a b/c?d" becomes
		/// "a%20b/c%3Fd".
		/// </summary>
		public static string EncodePath(string path)
		{
			var components = path.Split('/');
			for (var i = 0; i < components.Length; i++)
			{
				components[i] = Uri.EscapeDataString(components[i]);
			}

			return string.Join("/", components);
		}

		public static string DecodePath(string path)
		{
			var components = path.Split('/');
			for (var i = 0; i < components.Length; i++)
			{
				components[i] = Uri.UnescapeDataString(components[i]);
			}

			return string.Join("/", components);
		}

		public static string EncodeUrl(string url)
		{
			return Uri.EscapeDataString(url);
		}

		/// <summary>
		/// Unlike DecodeString, HttpUtility.UrlDecode also turns '+' into a space.
		/// </summary>
		public static string DecodeUrlLikeHttpUtility(string url)
		{
			return HttpUtility.UrlDecode(url);
		}

		public static string EncodeString(string value)
		{
			return Uri.EscapeDataString(value);
		}

		public static string DecodeString(string value)
		{
			return Uri.UnescapeDataString(value);
		}

		/// <summary>
		/// Slashes are not replaced, so separators are kept: "a:b?" becomes "a_b_".
		/// </summary>
		public static string CorrectPath(string path)
		{
			var illegalList = new List<char> {'?', '<', '>', ':', '*', '|', '"'};
			foreach (var illegal in illegalList)
			{
				path = path.Replace(illegal, '_');
			}

			return path;
		}

		/// <summary>
		/// Returns true when no invalid file-name character is found.
		/// </summary>
		public static bool CheckNameIllegalCharacters(string path)
		{
			var illegalList = Path.GetInvalidFileNameChars();
			var index = path.IndexOfAny(illegalList);

			return index < 0;
		}

		public static bool CheckPathIllegalCharacters(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			var subpaths = path.Split('/');

			foreach (var subpath in subpaths)
			{
				var illegalList = Path.GetInvalidFileNameChars();
				var index = subpath.IndexOfAny(illegalList);
				if (index >= 0)
				{
					return false;
				}

				// Empty segments from leading, trailing or doubled slashes pass, but
				// whitespace-only ones fail: "/a//b/" gives true, "a/ /b" false.
				if (!string.IsNullOrEmpty(subpath) && string.IsNullOrWhiteSpace(subpath))
				{
					return false;
				}
			}

			return true;
		}
	}
}
