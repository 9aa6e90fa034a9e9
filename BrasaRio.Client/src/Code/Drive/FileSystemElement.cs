using System;
using System.Collections.Generic;

namespace BrasaRio.Client.Code.Drive;

/// <summary>
/// A file or folder of the drive: its name, the item it shows, and its children, loaded on first
/// use by the loader given (null children are loaded again on the next use).
/// </summary>
internal class FileSystemElement<T>
{
    private readonly Func<T, bool, List<FileSystemElement<T>>> loadChildren;
    private List<FileSystemElement<T>> children;

    public FileSystemElement(string name, T information, bool isLocal, Func<T, bool, List<FileSystemElement<T>>> loadChildren)
    {
        Name = name;
        Information = information;
        IsLocal = isLocal;
        this.loadChildren = loadChildren;
    }

    public string Name { get; }

    public T Information { get; }

    /// <summary>
    /// True for an element found only in the local cache folder, not on the server.
    /// </summary>
    public bool IsLocal { get; }

    public List<FileSystemElement<T>> Children
    {
        get => children ??= loadChildren?.Invoke(Information, IsLocal);
        set => children = value;
    }
}
