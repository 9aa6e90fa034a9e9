/*
 * Parses a count-prefixed list of fixed-size binary file records from a stream, lazily, as the
 * caller enumerates. A 32-bit count comes first. Each FileDescriptor constructor then reads one
 * 592-byte record from the shared BinaryReader. Read yields whole records and ReadFileNames yields
 * only their names, both starting at the stream's current position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace BrasaRio.Client.Helpers;

internal static class FileDescriptorReader
{
    public static IEnumerable<FileDescriptor> Read(Stream fileDescriptorStream)
    {
        BinaryReader? reader = new BinaryReader(fileDescriptorStream);

        // Nothing is read, not even this count, until enumeration starts. A count of 0 yields an
        // empty sequence, and stopping early leaves the stream part-way through the record list.
        uint count = reader.ReadUInt32();
        while (count > 0)
        {
            FileDescriptor? fileDescriptor = new FileDescriptor(reader);
            yield return fileDescriptor;
            count--;
        }
    }

    public static IEnumerable<string> ReadFileNames(Stream fileDescriptorStream)
    {
        BinaryReader? reader = new BinaryReader(fileDescriptorStream);

        uint count = reader.ReadUInt32();
        while (count > 0)
        {
            FileDescriptor? fileDescriptor = new FileDescriptor(reader);
            yield return fileDescriptor.FileName;
            count--;
        }
    }

    internal sealed class FileDescriptor
    {
        public FileDescriptorFlags Flags { get; set; }

        public Guid ClassId { get; set; }

        public Size Size { get; set; }

        public Point Point { get; set; }

        public FileAttributes FileAttributes { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public long FileSize { get; set; }

        public string FileName { get; set; }

        public FileDescriptor(BinaryReader reader)
        {
            Flags = (FileDescriptorFlags)reader.ReadUInt32();
            ClassId = new Guid(reader.ReadBytes(16));
            Size = new Size(reader.ReadInt32(), reader.ReadInt32());
            Point = new Point(reader.ReadInt32(), reader.ReadInt32());
            FileAttributes = (FileAttributes)reader.ReadUInt32();
            // Each timestamp is a 64-bit count of 100-ns ticks added to 1 January 1601, giving a
            // DateTime of unspecified kind.
            CreationTime = new DateTime(1601, 1, 1).AddTicks(reader.ReadInt64());
            LastAccessTime = new DateTime(1601, 1, 1).AddTicks(reader.ReadInt64());
            LastWriteTime = new DateTime(1601, 1, 1).AddTicks(reader.ReadInt64());
            // The high 32 bits are stored before the low ones: high 1 and low 5 give 4294967301.
            FileSize = ((long)reader.ReadUInt32() << 32) | reader.ReadUInt32();

            // The name is a fixed 520-byte UTF-16 field. The scan stops at the first pair of zero
            // bytes at an even offset, or takes the whole field when there is none.
            byte[]? chars = reader.ReadBytes(520);
            int count;
            for (count = 0; count < chars.Length; count += 2)
            {
                if (chars[count] == 0 && chars[count + 1] == 0)
                {
                    break;
                }
            }

            FileName = Encoding.Unicode.GetString(chars, 0, count);
        }
    }
}
