/*
 * Builds a binary DAT file from a text file and a reference DAT. The reference supplies the three
 * 32-bit header sizes, the four bytes after them and a block of entry data. Each text line after
 * the first four becomes a UTF-16 string. All lines are parsed before anything after the header is
 * written, so their lengths can be summed into cumulative offsets that come before the copied
 * block and the strings.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace _7th_Dragon_DAT_Builder
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage:\ndatbuilder.exe IN_FILE REF_FILE OUT_FILE");
                return;
            }

            string inFile = args[0];
            string refFile = args[1];
            string outFile = args[2];

            List<string> fileData = new List<string>();
            List<uint> lineLength = new List<uint>();

            StreamReader inReader = new StreamReader(File.Open(inFile, FileMode.Open));
            BinaryReader refReader = new BinaryReader(File.Open(refFile, FileMode.Open), Encoding.Unicode);

            // The three sizes are read in this order and reused below as limits for skipping and
            // copying reference bytes.
            uint headerSize = refReader.ReadUInt32();
            uint offsetDataSize = refReader.ReadUInt32();
            uint entryTableSize = refReader.ReadUInt32();

            using (BinaryWriter outWriter = new BinaryWriter(File.Open(outFile, FileMode.Create), Encoding.Unicode))
            {
                outWriter.Write(headerSize);
                outWriter.Write(offsetDataSize);
                outWriter.Write(entryTableSize);
                outWriter.Write(refReader.ReadBytes(4));

                // Skip first four lines; just metadata
                inReader.ReadLine(); inReader.ReadLine(); inReader.ReadLine(); inReader.ReadLine();

                string line = "";
                while ((line = inReader.ReadLine()) != null)
                {
                    string output = parseText(line);
                    fileData.Add(output);
                    lineLength.Add((uint)output.Length);
                }

                uint currentOffset = 0;
                // Each value is the running total of character counts (UTF-16 code units, not
                // bytes) up to the end of line i. Lines of length 4, 3 and 2 give 4 and 7, and the
                // last line's end is not written.
                for (int i = 0; i < fileData.Count - 1; i++)
                {
                    currentOffset += lineLength[i];
                    outWriter.Write(currentOffset);
                }

                // Skips the rest of the reference's offset data, less the four bytes already
                // copied, so the next read starts at the block that is copied unchanged.
                refReader.ReadBytes((int)(offsetDataSize - headerSize) - 4);
                outWriter.Write(refReader.ReadBytes((int)(entryTableSize - offsetDataSize)));

                // Write modified lines
                for (int i = 0; i < fileData.Count; i++)
                {
                    outWriter.Write(Encoding.Unicode.GetBytes(fileData[i]));
                }
            }
        }

        private static string parseText(string line)
        {
            // Tags become newline and null characters before the first six characters are dropped.
            // A line shorter than six characters after replacement makes Substring throw.
            string output = line.Replace("[BR]", "\n").Replace("[END]", "\0");
            return output.Substring(6);
        }
    }
}
