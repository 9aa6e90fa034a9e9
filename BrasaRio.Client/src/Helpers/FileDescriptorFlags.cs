using System;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// The members of a shell FILEDESCRIPTOR record that hold values (its dwFlags).
/// </summary>
[Flags]
internal enum FileDescriptorFlags : uint
{
    ClassId = 0x00000001,
    SizePoint = 0x00000002,
    Attributes = 0x00000004,
    CreateTime = 0x00000008,
    AccessTime = 0x00000010,
    WritesTime = 0x00000020,
    FileSize = 0x00000040,
    ProgressUI = 0x00004000,
    LinkUI = 0x00008000,
    Unicode = 0x80000000
}
