/*
 * Reads the machine field of a PE file's COFF header: the DOS header's e_lfanew (offset 0x3C)
 * points at the "PE\0\0" signature, which the 16-bit machine value follows.
 */
using System;
using System.IO;

namespace Microsoft.VisualStudio.DesignTools.Utility.IO
{
    public static class PEHeader
    {
        private const ushort DosSignature = 0x5A4D;
        private const uint PESignature = 0x00004550;

        /// <summary>
        /// True when the file is a PE image whose machine field is one of the given values; false for
        /// a missing file or one that is no PE image.
        /// </summary>
        public static bool CheckPEHeaderForMachineType(string path, short[] machineTypes)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                Stream stream = reader.BaseStream;
                if (stream.Length < 0x40 || reader.ReadUInt16() != DosSignature)
                {
                    return false;
                }
                stream.Position = 0x3C;
                int peOffset = reader.ReadInt32();
                if (peOffset < 0 || peOffset > stream.Length - 6)
                {
                    return false;
                }
                stream.Position = peOffset;
                return reader.ReadUInt32() == PESignature && Array.IndexOf(machineTypes, reader.ReadInt16()) >= 0;
            }
        }
    }
}
