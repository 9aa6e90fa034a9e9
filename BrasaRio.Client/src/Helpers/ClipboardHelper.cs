/*
 * Puts links and share text on the Windows clipboard and registers the x-brasario URL scheme for
 * the current user. CopyLinks and CopyShareLink build a DataObject holding the same text in ANSI
 * and Unicode formats, and CopyLinks also adds an HTML version wrapped by CreateClipboardHtml.
 * Both pass the object to SafeSetDataObject, which retries while the clipboard is busy.
 * CopyItemsToClipboard takes its DataObject from the injected DataObjectHelper instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using Microsoft.Win32;
using Serilog;

namespace BrasaRio.Client.Helpers;
public class ClipboardHelper
{
  private readonly DataObjectHelper dataObjectHelper;
  /// <summary>
  /// Windows treats a class key as a URL protocol when it carries a value with this name;
  /// AssociateBrasaRioScheme writes it as an empty string.
  /// </summary>
  private const string UrlProtocol = "URL Protocol";
  private const string DefaultSchemeValue = "URL:BrasaRio";
  public ClipboardHelper(DataObjectHelper dataObjectHelper)
  {
    this.dataObjectHelper = dataObjectHelper;
  }

  /// <summary>
  /// Each link adds its URL as one plain-text line and one underlined anchor to the HTML, with Name
  /// as the visible text. An empty list still yields a data object, holding empty text and an HTML
  /// envelope with an empty fragment.
  /// </summary>
  internal void CopyLinks(List<ClipboardItem> links)
  {
    StringBuilder plainTextBuilder = new(); //text, unicodetext
    StringBuilder htmlBuilder = new(); //html
    foreach (var link in links)
    {
      plainTextBuilder.AppendLine(link.Url);
      htmlBuilder.AppendLine("<a href=\"" + link.Url + "\" style=\"text-decoration: underline;\">" + link.Name + "</a><br>");
    }

    var dataObject = new DataObject();
    dataObject.SetText(plainTextBuilder.ToString(), TextDataFormat.Text);
    dataObject.SetText(plainTextBuilder.ToString(), TextDataFormat.UnicodeText);

    // The Html format needs the clipboard HTML envelope with byte offsets, which
    // CreateClipboardHtml wraps around the anchors.
    dataObject.SetText(
      CreateClipboardHtml(htmlBuilder.ToString()),
      TextDataFormat.Html);

    SafeSetDataObject(dataObject);
  }

  /// <summary>
  /// Registers the x-brasario scheme under HKCU, so no elevation is needed. Each value is written
  /// only when it differs, which avoids rewriting values that are already correct.
  /// </summary>
  internal void AssociateBrasaRioScheme()
  {
    string applicationPath = typeof(App).Assembly.Location;

    string iconValue = $"{applicationPath,1}";
    // Quoting both parts keeps paths and URLs that contain spaces as single arguments; Windows
    // puts the opened URL in place of %1.
    string commandValue = $"\"{applicationPath}\" \"%1\"";
    using (RegistryKey userSchemeKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\x-brasario"))
    {
      if (userSchemeKey is not null)
      {
        // GetValue returns null for a missing value, which never equals the expected string, so a
        // fresh key gets every value written.
        if (userSchemeKey.GetValue(string.Empty) as string != DefaultSchemeValue)
        {
          userSchemeKey.SetValue(string.Empty, DefaultSchemeValue);
        }

        if (userSchemeKey.GetValue(UrlProtocol) as string != string.Empty)
        {
          userSchemeKey.SetValue(UrlProtocol, string.Empty);
        }

        using (RegistryKey iconKey = userSchemeKey.CreateSubKey("DefaultIcon"))
        {
          if (iconKey is not null)
          {
            // ReSharper disable once PossibleNullReferenceException
            if (iconKey.GetValue(string.Empty) as string != iconValue)
            {
              iconKey.SetValue(string.Empty, iconValue);
            }
          }
        }

        using (RegistryKey commandKey = userSchemeKey.CreateSubKey("shell\\open\\command"))
        {
          if (commandKey is not null)
          {
            // ReSharper disable once PossibleNullReferenceException
            if (commandKey.GetValue(string.Empty) as string != commandValue)
            {
              commandKey.SetValue(string.Empty, commandValue);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// https://docs.microsoft.com/en-gb/windows/win32/dataxchg/html-clipboard-format
  /// </summary>
  /// <param name="html"></param>
  /// <returns></returns>
  private static string CreateClipboardHtml(string html)
  {
    // The header is written with ten-digit placeholders, and each offset is the UTF-8 byte count
    // of everything built so far. With CRLF line endings the header is 105 bytes, so StartHTML
    // becomes 0000000105. The 32-character opening line plus its CRLF then puts StartFragment at
    // 0000000139.
    var builder = new StringBuilder();
    builder.AppendLine(@"Version:0.9");
    builder.AppendLine(@"StartHTML:0000000001");
    builder.AppendLine(@"EndHTML:0000000002");
    builder.AppendLine(@"StartFragment:0000000003");
    builder.AppendLine(@"EndFragment:0000000004");

    // Mark offset
    int offset = CalculateOffset(builder);

    builder.AppendLine("<html><body><!--StartFragment-->");
    // Mark start

    var startFragment = CalculateOffset(builder);
    builder.AppendLine(html);
    // Mark end
    var endFragment = CalculateOffset(builder);

    builder.AppendLine("<!--EndFragment--></body></html>");
    // Mark markup end
    var endHtml = CalculateOffset(builder);

    // Set offsets
    builder.Replace("0000000001", offset.ToString("D10"), 0, offset);
    // The D10 numbers are as long as the placeholders, so measured offsets stay valid; limiting
    // Replace to [0, offset) leaves matching digits inside the link HTML untouched.
    builder.Replace("0000000002", endHtml.ToString("D10"), 0, offset);
    builder.Replace("0000000003", startFragment.ToString("D10"), 0, offset);
    builder.Replace("0000000004", endFragment.ToString("D10"), 0, offset);

    return builder.ToString();
  }

  private static int CalculateOffset(StringBuilder builder)
  {
    // The format counts bytes, not characters, so a non-ASCII link name moves every later offset
    // by its extra bytes.
    return Encoding.UTF8.GetByteCount(builder.ToString());
  }

  internal void CopyShareLink(string link)
  {
    var dataObject = new DataObject();
    dataObject.SetText(link, TextDataFormat.Text);
    dataObject.SetText(link, TextDataFormat.UnicodeText);

    SafeSetDataObject(dataObject);
  }

  /// <summary>
  /// Tries ten times, sleeping 50 ms after each failure, so a clipboard held elsewhere blocks the
  /// caller for about half a second at most. After the last failure it returns without raising
  /// anything. Passing true asks that the data stay on the clipboard after the application exits.
  /// </summary>
  private void SafeSetDataObject(DataObject dataObject)
  {
    int numRetries = 10;
    while (--numRetries >= 0)
    {
      try
      {
        Clipboard.SetDataObject(dataObject, true);
      }
      catch
      {
        // Copying failed, wait a bit and try 
        // again until retries exhausted.
        Thread.Sleep(50);
        continue;
      }

      break;
    }
  }

  /// <summary>
  /// Unlike the other copy methods this makes a single attempt without the retry loop; a null
  /// context does nothing.
  /// </summary>
  public void CopyItemsToClipboard(ListViewViewModel sourceContext)
  {
    if (sourceContext is not null)
    {
      Clipboard.SetDataObject(dataObjectHelper.CreateClipboardDataObject(sourceContext));
    }
  }
}
