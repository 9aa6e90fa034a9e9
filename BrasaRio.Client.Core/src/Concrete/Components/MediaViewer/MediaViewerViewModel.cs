/*
 * Holds the URI that a media player binds to and offers a static extension test for deciding
 * whether a file is playable media. The test compares against a fixed table of extensions.
 */
using BrasaRio.Client.Core.Concrete.Base;
using System;
using System.Linq;

namespace BrasaRio.Client.Core.Concrete.Components.MediaViewer
{
  public class MediaViewerViewModel : BaseViewModel
  {
    private Uri _mediaPlayerSource;

    /// <summary>
    /// Every entry is lower case with a leading dot, so callers must pass the extension in that
    /// form, e.g. ".mp4" rather than "mp4".
    /// </summary>
    private static readonly String[] MediaExtensions = { ".mp4", 
                                                         ".mp3", 
                                                         ".asf", 
                                                         ".m4p", 
                                                         ".mpg", 
                                                         ".mpeg", 
                                                         ".mp2", 
                                                         ".mpe", 
                                                         ".mpv", 
                                                         ".m4v", 
                                                         ".3gp", 
                                                         ".3g2",
                                                         ".ogg",
                                                         ".mov", 
                                                         ".qt", 
                                                         ".avi",
                                                         ".wmv",
                                                         ".rm",
                                                         ".rmvb",
                                                         ".amv",
                                                         ".flv",   
                                                         ".f4v",
                                                         ".f4p",
                                                         ".f4a",
                                                         ".f4b",
                                                         ".wav",
                                                         ".flac",
                                                         ".aac",
                                                         ".wma"
                                                         };

    public Uri MediaPlayerSource
    {
      get
      {
        return _mediaPlayerSource;
      }
      set
      {
        _mediaPlayerSource = value;
        // Notifies on every assignment, even when the same URI is set again.
        OnNotifyPropertyChanged(nameof(MediaPlayerSource));
      }
    }

    /// <summary>
    /// Lower-cases the input before a linear search, so ".MP4" matches while "mp4" without the dot
    /// does not; a null extension throws on ToLower.
    /// </summary>
    public static bool IsMediaFile(String extension)
    {
      return MediaExtensions.Contains(extension.ToLower());
    }

    /// <summary>
    /// Needs no setup; MediaPlayerSource stays null until a caller assigns it.
    /// </summary>
    public MediaViewerViewModel()
    {

    }
  }
}
