/*
 * Produces WPF ImageSource icons for list rows, template items and details-tree items, plus shell
 * icons for file names. Folder-like types get a Material Light vector glyph from
 * CreateImageSource, cached by kind and checked-out flag. Documents get a PNG from the images
 * folder, named after the file extension with a _chkdout suffix for checked-out variants, which
 * GetIconImage loads and caches. Both caches, the folder and the file-system helper are shared
 * static state set up by GetImagesFolder. The ListViewItem and TemplateItem overloads of
 * ConvertIcon run it while the folder is unset. GetImageSource goes a separate way, through the
 * shell's system image list.
 */
using BrasaRio.Client.Code;
using Autofac;
using ControlzEx;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.WebDavClient.Models;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ListViewItem = BrasaRio.Services.Models.ListViewItem;

namespace BrasaRio.Client.Helpers
{
  public class IconExtractor
  {
    #region Public Static Methods
    /// <summary>
    /// The Bold methods return the normal, not checked-out, glyphs from the same icon cache
    /// ConvertIcon uses.
    /// </summary>
    public static ImageSource BoldFolder()
    {
      return CreateImageSource(PackIconMaterialLightKind.Folder, false);
    }

    public static ImageSource BoldMonitor()
    {
      return CreateImageSource(PackIconMaterialLightKind.Monitor, false);
    }

    public static ImageSource BoldStar()
    {
      return CreateImageSource(PackIconMaterialLightKind.Star, false);
    }

    /// <summary>
    /// Folders get the blue folder glyph and documents get their checked-out file image. Any other
    /// type returns null.
    /// </summary>
    public static ImageSource CheckedOutIcon(ListViewItem item)
    {
      // This does not set up the images folder, so a document here relies on GetImagesFolder
      // having run already. GetCheckedoutImage asks for the _chkdout file whatever IsCheckedOut
      // says.
      return item.Type switch
      {
        Services.Models.ObjectType.Folder
          => CreateImageSource(PackIconMaterialLightKind.Folder, true),
        Services.Models.ObjectType.Document
          => GetCheckedoutImage(item),
        _
          => null
      };
    }

    /// <summary>
    /// A TemplateItem Template always gets the checked-out colour, while a Folder gets the normal
    /// one.
    /// </summary>
    public static ImageSource ConvertIcon(TemplateItem item)
    {
      // Documents here pass no checked-out suffix to GetIconImage, so they always use the plain
      // extension image.
      if (string.IsNullOrEmpty(imagesFolder))
      {
        GetImagesFolder();
      }

      return item.Type switch
      {
        TemplateItemType.Folder => CreateImageSource(PackIconMaterialLightKind.Folder, false),
        TemplateItemType.Template => CreateImageSource(PackIconMaterialLightKind.Folder, true),
        TemplateItemType.Document => GetImage(item),
        _ => null
      };
    }
    /// <summary>
    /// This does not run GetImagesFolder, so it depends on an earlier ListViewItem or TemplateItem
    /// conversion having set up the folder and caches. The item's Value text serves as the path.
    /// </summary>
    public static ImageSource ConvertIcon(Client.Core.Models.DetailsTreeItem item)
    {
      return GetImage(item);
    }

    /// <summary>
    /// Root, home and plain folders always get the normal colour, and only ContentsFolder follows
    /// IsCheckedOut. Invalid and unknown types yield null.
    /// </summary>
    public static ImageSource ConvertIcon(ListViewItem row)
    {
      if (string.IsNullOrEmpty(imagesFolder))
      {
        GetImagesFolder();
      }

      return row.Type switch
      {
        Services.Models.ObjectType.RootFolder
          => CreateImageSource(PackIconMaterialLightKind.Monitor, false),

        Services.Models.ObjectType.HomeFolder
          => CreateImageSource(PackIconMaterialLightKind.Star, false),

        Services.Models.ObjectType.Folder
          => CreateImageSource(PackIconMaterialLightKind.Folder, false),

        Services.Models.ObjectType.ContentsFolder
          => CreateImageSource(PackIconMaterialLightKind.Folder, row.IsCheckedOut),

        Services.Models.ObjectType.Document
          => GetImage(row),

        Services.Models.ObjectType.Invalid
          => null,

        _
          => null
      };
    }

    /// <summary>
    /// Fills and outlines the File glyph in white with a 0.5 pen, building a new image on each call
    /// outside the icon cache.
    /// </summary>
    public static ImageSource DrawFile()
    {
      PackIconMaterialLightKind kind = PackIconMaterialLightKind.File;

      SolidColorBrush bg = new SolidColorBrush(System.Windows.Media.Colors.White);

      PackIconBase<PackIconMaterialLightKind> icon = new PackIconMaterialLight() { Kind = kind };

      GeometryDrawing geometryDrawingBorders = new GeometryDrawing
      { Geometry = Geometry.Parse(icon.Data.ToString()), Brush = bg, Pen = new System.Windows.Media.Pen(bg, 0.5) };

      DrawingGroup drawingGroup = new DrawingGroup() { Children = { geometryDrawingBorders } };
      return new DrawingImage() { Drawing = drawingGroup };
    }
    #endregion

    #region Private

    /// <summary>
    /// Used both as the Guid attribute of IImageList and as the interface ID that GetIcon passes to
    /// SHGetImageList.
    /// </summary>
    private const string IID_IImageList = "46EB5926-582E-4017-9FDF-E8998DAA0950";

    // Good sizes are: 16, 32, 48, 256
    public const int LARGE = 0;
    public const int SMALL = 1;
    public const int EXTRALARGE = 2;
    public const int SYSSMALL = 3;
    public const int JUMBO = 4;

    /// <summary>
    /// Laid out field by field like the shell's file-info structure; GetIcon passes its marshalled
    /// size as cbFileInfo and reads back only iIcon.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SHFILEINFO
    {
      public const int NAMESIZE = 80;
      public nint hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
      public string szTypeName;
    };

    // See: http://www.pinvoke.net/default.aspx/Enums/ImageListDrawItemConstants.html
    // 32 | 1
    [StructLayout(LayoutKind.Sequential)]
    private struct IMAGELISTDRAWPARAMS
    {
      public int cbSize;
      public nint himl;
      public int i;
      public nint hdcDst;
      public int x;
      public int y;
      public int cx;
      public int cy;
      public int xBitmap;        // x offest from the upperleft of bitmap
      public int yBitmap;        // y offset from the upperleft of bitmap
      public int rgbBk;
      public int rgbFg;
      public int fStyle;
      public int dwRop;
      public int fState;
      public int Frame;
      public int crEffect;
    }

    /// <summary>
    /// IMAGELISTDRAWPARAMS, IMAGEINFO, RECT and POINT serve only as parameter types of IImageList
    /// methods; this class never fills them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct IMAGEINFO
    {
      public nint hbmImage;
      public nint hbmMask;
      public int Unused1;
      public int Unused2;
      public RECT rcImage;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
      public int left, top, right, bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
      private int x;
      private int y;
    }

    // See: http://msdn.microsoft.com/en-us/library/windows/desktop/bb762185(v=vs.85).aspx
    [Guid(IID_IImageList)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IImageList
    {
      /// <summary>
      /// With InterfaceIsIUnknown, calls go by declaration order, so these methods must keep the
      /// native interface's order even though only GetIcon is called. Reordering or removing one
      /// would send calls to the wrong slot. PreserveSig returns the HRESULT instead of throwing.
      /// </summary>
      [PreserveSig]
      int Add(
        nint hbmImage,
        nint hbmMask,
        ref int pi);

      [PreserveSig]
      int ReplaceIcon(
          int i,
          nint hicon,
          ref int pi);

      [PreserveSig]
      int SetOverlayImage(
          int iImage,
          int iOverlay);

      [PreserveSig]
      int Replace(
          int i,
          nint hbmImage,
          nint hbmMask);

      [PreserveSig]
      int AddMasked(
          nint hbmImage,
          int crMask,
          ref int pi);

      [PreserveSig]
      int Draw(ref IMAGELISTDRAWPARAMS pimldp);

      [PreserveSig]
      int Remove(int i);

      [PreserveSig]
      int GetIcon(
          int i,
          int flags,
          ref nint picon);

      [PreserveSig]
      int GetImageInfo(
          int i,
          ref IMAGEINFO pImageInfo);

      [PreserveSig]
      int Copy(
          int iDst,
          IImageList punkSrc,
          int iSrc,
          int uFlags);

      [PreserveSig]
      int Merge(
          int i1,
          IImageList punk2,
          int i2,
          int dx,
          int dy,
          ref Guid riid,
          ref nint ppv);

      [PreserveSig]
      int Clone(
          ref Guid riid,
          ref nint ppv);

      [PreserveSig]
      int GetImageRect(
          int i,
          ref RECT prc);

      [PreserveSig]
      int GetIconSize(
          ref int cx,
          ref int cy);

      [PreserveSig]
      int SetIconSize(
          int cx,
          int cy);

      [PreserveSig]
      int GetImageCount(ref int pi);

      [PreserveSig]
      int SetImageCount(
          int uNewCount);

      [PreserveSig]
      int SetBkColor(
          int clrBk,
          ref int pclr);

      [PreserveSig]
      int GetBkColor(ref int pclr);

      [PreserveSig]
      int BeginDrag(
          int iTrack,
          int dxHotspot,
          int dyHotspot);

      [PreserveSig]
      int EndDrag();

      [PreserveSig]
      int DragEnter(
          nint hwndLock,
          int x,
          int y);

      [PreserveSig]
      int DragLeave(nint hwndLock);

      [PreserveSig]
      int DragMove(int x, int y);

      [PreserveSig]
      int SetDragCursorImage(
          ref IImageList punk,
          int iDrag,
          int dxHotspot,
          int dyHotspot);

      [PreserveSig]
      int DragShowNolock(int fShow);

      [PreserveSig]
      int GetDragImage(
          ref POINT ppt,
          ref POINT pptHotspot,
          ref Guid riid,
          ref nint ppv);

      [PreserveSig]
      int GetItemFlags(
          int i,
          ref int dwFlags);

      [PreserveSig]
      int GetOverlayImage(
          int iOverlay,
          ref int piIndex);
    };

    private static class Shell32
    {
      public const int SHIL_LARGE = 0;        // 32x32
      public const int SHIL_SMALL = 1;        // 16X16
      public const int SHIL_EXTRALARGE = 2;
      public const int SHIL_SYSSMALL = 3;
      public const int SHIL_JUMBO = 4;        // 256x256
      public const int SHIL_LAST = SHIL_JUMBO;

      public const int ILD_TRANSPARENT = 1;
      public const int ILD_IMAGE = 32;

      [DllImport("shell32.dll", EntryPoint = "#727")]
      public extern static int SHGetImageList(
          int iImageList,
          ref Guid riid,
          ref IImageList ppv);

      /// <summary>
      /// GetImageSource frees the handle from GetIcon with this, since Icon.FromHandle does not
      /// take ownership of it.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]
      public static extern int DestroyIcon(nint hIcon);

      [DllImport("shell32.dll")]
      public static extern uint SHGetIDListFromObject([MarshalAs(UnmanagedType.IUnknown)] object iUnknown, out nint ppidl);

      [DllImport("Shell32.dll")]
      public static extern nint SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref SHFILEINFO psfi,
        uint cbFileInfo,
        uint uFlags);
    }

    // See: https://msdn.microsoft.com/en-us/library/windows/desktop/bb762179(v=vs.85).aspx
    // `man SHGetFileInfo`
    [Flags]
    private enum SHGFI : uint
    {
      /// <summary>get icon</summary>
      Icon = 0x000000100,
      /// <summary>get display name</summary>
      DisplayName = 0x000000200,
      /// <summary>get type name</summary>
      TypeName = 0x000000400,
      /// <summary>get attributes</summary>
      Attributes = 0x000000800,
      /// <summary>get icon location</summary>
      IconLocation = 0x000001000,
      /// <summary>return exe type</summary>
      ExeType = 0x000002000,
      /// <summary>get system icon index</summary>
      SysIconIndex = 0x000004000,
      /// <summary>put a link overlay on icon</summary>
      LinkOverlay = 0x000008000,
      /// <summary>show icon in selected state</summary>
      Selected = 0x000010000,
      /// <summary>show only specified attributes</summary>
      Attr_Specified = 0x000020000,
      /// <summary>get large icon</summary>
      LargeIcon = 0x000000000,
      /// <summary>get small icon</summary>
      SmallIcon = 0x000000001,
      /// <summary>get open icon</summary>
      OpenIcon = 0x000000002,
      /// <summary>get shell size icon</summary>
      ShellIconSize = 0x000000004,
      /// <summary>pszPath is a pidl</summary>
      PIDL = 0x000000008,
      /// <summary>use passed dwFileAttribute</summary>
      UseFileAttributes = 0x000000010,
      /// <summary>apply the appropriate overlays</summary>
      AddOverlays = 0x000000020,
      // <summary>Get the index of the overlay in the upper 8 bits of the iIcon</summary>
      OverlayIndex = 0x000000040,
    }

    /// <summary>
    /// Null or empty until GetImagesFolder runs; ConvertIcon checks it to decide whether to run the
    /// setup.
    /// </summary>
    private static string imagesFolder;
    /// <summary>
    /// Keyed by final icon file name such as docx.png or docx_chkdout.png, and replaced by an empty
    /// dictionary whenever the images folder changes.
    /// </summary>
    private static Dictionary<string, ImageSource> cachedImages;
    /// <summary>
    /// Keyed by kind plus flag, e.g. FolderFalse. It is null until GetImagesFolder runs, and while
    /// null CreateImageSource builds glyphs without caching them.
    /// </summary>
    private static Dictionary<string, ImageSource> cachedIcons;
    private static IFileSystemHelper fileSystemHelper;

    /// <summary>
    /// Resets the image cache when the helper's ImagesDataFolder differs from the stored one. It
    /// then subscribes to ConnectionChanged so that a reconnect reporting a different folder does
    /// the same. Each run adds another subscription and a fresh, empty icon cache. Callers run it
    /// only while imagesFolder is null or empty, so it repeats on every such call while the helper
    /// reports no folder.
    /// </summary>
    private static void GetImagesFolder()
    {
      fileSystemHelper = ServiceProviders.Container.Resolve<IFileSystemHelper>();

      if (fileSystemHelper?.ImagesDataFolder != imagesFolder)
      {
        imagesFolder = fileSystemHelper?.ImagesDataFolder;
        cachedImages = new Dictionary<string, ImageSource>();
      }

      ServiceProviders.Container.Resolve<Services.Abstracts.IMessageHub>()
        .Messages<Core.Messages.ConnectionChanged>()
        .Subscribe(e =>
      {
        if (e.IsConnected)
        {
          if (fileSystemHelper?.ImagesDataFolder != imagesFolder)
          {
            imagesFolder = fileSystemHelper?.ImagesDataFolder;
            cachedImages = new Dictionary<string, ImageSource>();
          }
        }
      });
      cachedIcons = new Dictionary<string, ImageSource>();
    }

    /// <summary>
    /// With UseFileAttributes and attribute 0, the shell resolves the name by its extension, so
    /// fName need not exist; the call only yields the system index iIcon. That index is read from
    /// the image list chosen by size, one of the SHIL indices rather than pixels. The caller must
    /// destroy the returned handle.
    /// </summary>
    private static Icon GetIcon(string fName, int size)
    {
      SHFILEINFO shfi = new SHFILEINFO();
      var flags = SHGFI.SysIconIndex | SHGFI.UseFileAttributes;

      nint hImgSmall = IntPtr.Zero;

      Shell32.SHGetFileInfo(
          fName,
          0,
          ref shfi,
          (uint)Marshal.SizeOf(shfi),
          (uint)flags);

      IImageList spiml = null;
      Guid guil = new Guid(IID_IImageList);
      Shell32.SHGetImageList(size, ref guil, ref spiml);
      spiml.GetIcon(shfi.iIcon, Shell32.ILD_TRANSPARENT | Shell32.ILD_IMAGE, ref hImgSmall);

      return Icon.FromHandle(hImgSmall);
    }

    /// <summary>
    /// The text after the last dot names the icon, e.g. /t/plan.xlsx gives xlsx.png; with no dot
    /// the whole path is used.
    /// </summary>
    private static ImageSource GetImage(Services.Models.Administration.Templates.TemplateItem item)
    {
      return GetIconImage(
        item.Path.Substring(item.Path.LastIndexOf('.') + 1) + ".png",
        string.Empty,
        item.Path);
    }

    private static ImageSource GetImage(Client.Core.Models.DetailsTreeItem item)
    {
      return GetIconImage(
        item.Value.ToString().Substring(item.Value.ToString().LastIndexOf('.') + 1) + ".png",
        string.Empty,
        item.Value.ToString());
    }

    /// <summary>
    /// Narrows iconName in stages to the image it returns. checkedOut is empty or _chkdout and
    /// picks which fallback variant to use.
    /// </summary>
    private static ImageSource GetIconImage(string iconName, string checkedOut, string path)
    {
      BitmapImage image = null;
      string fileImageName = null;
      try
      {
        fileImageName = Path.Combine(imagesFolder, iconName);
        fileSystemHelper = ServiceProviders.Container.Resolve<IFileSystemHelper>();
        // The local name is computed only as a check and discarded. If building the path or the
        // local name throws, the catch switches to the bad-character image.
        fileSystemHelper.LocalName(new Services.Models.ObjectDescriptor
        {
          Path = new DavPath(path)
        });
      }
      catch (Exception)
      {
        iconName = string.IsNullOrEmpty(checkedOut) ? "bad_char_std.png" : "bad_char_chkdout.png";
      }

      // fileImageName stays null only when Path.Combine threw, and then the bad-character name is
      // kept. Otherwise a missing extension image falls back to the document image. For example, a
      // checked-out report.xyz with no xyz_chkdout.png ends up as document_chkdout.png.
      if (!string.IsNullOrEmpty(fileImageName))
      {
        try
        {
          if (File.Exists(fileImageName))
          {
            image = new BitmapImage(new Uri(fileImageName));
          }
          else
          {
            iconName = $"document{checkedOut}.png";
          }
        }
        catch (Exception)
        {
          iconName = $"document{checkedOut}.png";
        }
      }

      // The cache is keyed by the final name, so all extensions sharing a fallback reuse one
      // entry; on a hit, an image loaded above is dropped in favour of the cached one.
      if (cachedImages.ContainsKey(iconName))
      {
        return cachedImages[iconName];
      }

      if (File.Exists(Path.Combine(imagesFolder, iconName)))
      {
        image = new BitmapImage(new Uri(Path.Combine(imagesFolder, iconName)));
      }

      // A name whose file does not exist is stored as null, so later calls return null without
      // checking the disk until GetImagesFolder replaces the cache.
      cachedImages.Add(iconName, image);
      return image;
    }

    private static ImageSource GetCheckedoutImage(Services.Models.ListViewItem item)
    {
      // Appends _chkdout regardless of IsCheckedOut, e.g. spec.pdf asks for pdf_chkdout.png.
      string extension = item.Path.Substring(item.Path.ToString().LastIndexOf('.') + 1);
      string checkedOut = "_chkdout";

      return GetIconImage(extension + $"{checkedOut}.png", checkedOut, item.Path.ToString());
    }

    private static ImageSource GetImage(Services.Models.ListViewItem row)
    {
      string extension = row.Path.Substring(row.Path.ToString().LastIndexOf('.') + 1);
      string checkedOut = string.Empty;

      // Only checked-out rows get the suffix, so report.docx maps to docx.png or docx_chkdout.png.
      if (row.IsCheckedOut)
      {
        checkedOut = "_chkdout";
      }

      return GetIconImage(extension + $"{checkedOut}.png", checkedOut, row.Path.ToString());
    }

    /// <summary>
    /// The key is the kind's name followed by True or False, e.g. FolderTrue. The lookup's
    /// concatenation and the interpolated key in Add give the same text. The glyph is filled and
    /// outlined in RGB 45,140,52, or 40,136,201 when checked out, with a one-unit pen.
    /// </summary>
    private static ImageSource CreateImageSource(PackIconMaterialLightKind kind, bool checkedOut)
    {
      if (cachedIcons != null && cachedIcons.ContainsKey(kind + checkedOut.ToString()))
      {
        return cachedIcons[kind + checkedOut.ToString()];
      }

      PackIconBase<PackIconMaterialLightKind> icon = new PackIconMaterialLight() { Kind = kind };

      var color = System.Windows.Media.Color.FromArgb(255, 45, 140, 52);
      if (checkedOut)
      {
        color = System.Windows.Media.Color.FromArgb(255, 40, 136, 201);
      }

      SolidColorBrush nbackground = new SolidColorBrush(color);

      GeometryDrawing geometryDrawingBorders = new GeometryDrawing
      { Geometry = Geometry.Parse(icon.Data.ToString()), Brush = nbackground, Pen = new System.Windows.Media.Pen(nbackground, 1) };

      DrawingGroup drawingGroup = new DrawingGroup() { Children = { geometryDrawingBorders } };
      DrawingImage drawingImage = new DrawingImage() { Drawing = drawingGroup };
      cachedIcons?.Add($"{kind}{checkedOut}", drawingImage);
      return drawingImage;
    }

    /// <summary>
    /// ToImageSource reads the icon handle, so DestroyIcon has to come after it; leaving it out
    /// would leave one icon handle undestroyed per call.
    /// </summary>
    public static ImageSource GetImageSource(string fileName, int size)
    {
      Icon icon = GetIcon(fileName, size);
      ImageSource source = ToImageSource(icon);
      Shell32.DestroyIcon(icon.Handle);
      return source;
    }

    /// <summary>
    /// Int32Rect.Empty takes the whole icon, and the empty size options keep its native size.
    /// </summary>
    private static ImageSource ToImageSource(Icon icon)
    {
      return Imaging.CreateBitmapSourceFromHIcon(
          icon.Handle,
          Int32Rect.Empty,
          BitmapSizeOptions.FromEmptyOptions());
    }
    #endregion
  }

}
