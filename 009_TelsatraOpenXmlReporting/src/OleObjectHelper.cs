using System;
using System.IO;
using System.Text;

namespace Telsatra.OpenXmlReporting
{
    /// <summary>
    /// Wraps a file as an OLE Package object: a compound file (MS-CFB, version 3) whose root holds
    /// the Package class id and one "\x01Ole10Native" stream with the file's name, path and bytes.
    /// </summary>
    internal static class OleObjectHelper
    {
        private const uint EndOfChain = 0xFFFFFFFE, FreeSect = 0xFFFFFFFF, FatSect = 0xFFFFFFFD, NoStream = 0xFFFFFFFF;
        private static readonly Guid PackageClsid = new Guid("0003000C-0000-0000-C000-000000000046");

        /// <summary>Writes filePath as an OLE Package compound file to outputBinaryName.</summary>
        /// <returns>False, with the reasons in errorMessages, when the file could not be wrapped.</returns>
        internal static bool ExportOleFile(string filePath, string outputBinaryName, out StringBuilder errorMessages)
        {
            errorMessages = new StringBuilder();
            try
            {
                byte[] native = Ole10Native(filePath);
                // Streams under 4096 bytes would belong in the mini stream; the native data carries
                // its own length, so it is padded to 4096 and stored in regular sectors.
                int streamSize = Math.Max(native.Length, 4096);
                int dataSectors = (streamSize + 511) / 512;
                int fatSectors = (dataSectors + 1 + 126) / 127;
                if (fatSectors > 109)
                {
                    errorMessages.AppendLine("File " + filePath + " is too large to embed as an OLE object");
                    return false;
                }
                int dirSector = fatSectors, firstData = fatSectors + 1;

                using (BinaryWriter w = new BinaryWriter(File.Create(outputBinaryName)))
                {
                    // Header
                    w.Write(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 });
                    w.Write(new byte[16]);
                    w.Write((ushort)0x3E); w.Write((ushort)3); w.Write((ushort)0xFFFE); w.Write((ushort)9); w.Write((ushort)6);
                    w.Write(new byte[6]);
                    w.Write(0); w.Write(fatSectors); w.Write(dirSector); w.Write(0); w.Write(4096);
                    w.Write(EndOfChain); w.Write(0); w.Write(EndOfChain); w.Write(0);
                    for (int i = 0; i < 109; i++) w.Write(i < fatSectors ? (uint)i : FreeSect);

                    // FAT
                    for (int i = 0; i < fatSectors * 128; i++)
                    {
                        if (i < fatSectors) w.Write(FatSect);
                        else if (i == dirSector) w.Write(EndOfChain);
                        else if (i < firstData + dataSectors) w.Write(i == firstData + dataSectors - 1 ? EndOfChain : (uint)(i + 1));
                        else w.Write(FreeSect);
                    }

                    // Directory: root, the stream, two unused entries
                    DirEntry(w, "Root Entry", 5, 1, PackageClsid, EndOfChain, 0);
                    DirEntry(w, "\u0001Ole10Native", 2, NoStream, Guid.Empty, (uint)firstData, streamSize);
                    DirEntry(w, "", 0, NoStream, Guid.Empty, 0, 0);
                    DirEntry(w, "", 0, NoStream, Guid.Empty, 0, 0);

                    w.Write(native);
                    w.Write(new byte[dataSectors * 512 - native.Length]);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessages.AppendLine(ex.Message);
                return false;
            }
        }

        private static byte[] Ole10Native(string filePath)
        {
            byte[] data = File.ReadAllBytes(filePath);
            Encoding ansi = Encoding.Default;
            MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body))
            {
                byte[] label = ansi.GetBytes(Path.GetFileName(filePath) + "\0");
                byte[] path = ansi.GetBytes(filePath + "\0");
                w.Write((ushort)2); w.Write(label); w.Write(path);
                w.Write((ushort)0); w.Write((ushort)3);
                w.Write(path.Length); w.Write(path);
                w.Write(data.Length); w.Write(data);
            }
            byte[] content = body.ToArray();
            byte[] result = new byte[content.Length + 4];
            BitConverter.GetBytes(content.Length).CopyTo(result, 0);
            content.CopyTo(result, 4);
            return result;
        }

        private static void DirEntry(BinaryWriter w, string name, byte type, uint child, Guid clsid, uint start, int size)
        {
            byte[] nameBytes = new byte[64];
            Encoding.Unicode.GetBytes(name).CopyTo(nameBytes, 0);
            w.Write(nameBytes);
            w.Write((ushort)(name.Length == 0 ? 0 : (name.Length + 1) * 2));
            w.Write(type); w.Write((byte)(type == 0 ? 0 : 1));
            w.Write(NoStream); w.Write(NoStream); w.Write(child);
            w.Write(clsid.ToByteArray());
            w.Write(0); w.Write(0L); w.Write(0L);
            w.Write(start); w.Write((long)size);
        }
    }
}
