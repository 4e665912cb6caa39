/*
 * Checks the datbuilder program end to end by invoking its entry point on temporary files. One
 * test checks that a DAT file is rebuilt from numbered, tagged text lines plus a reference DAT;
 * the other checks that a wrong argument count only prints usage.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace _7th_Dragon_DAT_Builder
{
    public class ProgramTests
    {
        /// <summary>
        /// Invoke receives the string array wrapped in an object array so it binds as Main's single
        /// parameter.
        /// </summary>
        private static void Run(params string[] args)
        {
            Assembly.Load("datbuilder").EntryPoint.Invoke(null, new object[] { args });
        }

        // Header words, offset table, entry table, then UTF-16LE text
        private static byte[] Dat(uint[] words, byte[] entryTable, string text)
        {
            // Six words give 24 bytes; UTF-16 text adds two bytes per character.
            return words.SelectMany(BitConverter.GetBytes).Concat(entryTable)
                .Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        [Fact]
        public void BuildsDatFromEditedLinesAndReference()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inFile = Path.Combine(dir, "in.txt"), refFile = Path.Combine(dir, "ref.dat"), outFile = Path.Combine(dir, "out.dat");
            byte[] entryTable = { 1, 2, 3, 4 };
            // Words 12, 24 and 28 match the byte starts of the offset table, entry table and text;
            // 0, 3 and 5 are character offsets of "ab", "c" and "de".
            File.WriteAllBytes(refFile, Dat(new uint[] { 12, 24, 28, 0, 3, 5 }, entryTable, "ab\0c\0de\0"));
            File.WriteAllText(inFile, "m1\nm2\nm3\nm4\n0000: Hello[BR]you[END]\n0001: Hi[END]\n0002: Bye[END]\n");

            Run(inFile, refFile, outFile);

            // "Hello\nyou\0" is 10 characters, so "Hi" starts at 10 and "Bye" at 13, while the
            // other words and the entry table are unchanged.
            Assert.Equal(Dat(new uint[] { 12, 24, 28, 0, 10, 13 }, entryTable, "Hello\nyou\0Hi\0Bye\0"), File.ReadAllBytes(outFile));
        }

        [Fact]
        public void WrongArgumentCountPrintsUsageAndWritesNothing()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Run(Path.Combine(dir, "in.txt"), Path.Combine(dir, "out.dat"));
            }
            finally
            {
                // Restoring Console.Out in finally keeps later tests from writing into this
                // StringWriter.
                Console.SetOut(console);
            }

            Assert.Contains("Usage:\ndatbuilder.exe IN_FILE REF_FILE OUT_FILE", output.ToString());
            // The directory must stay empty, so no output file may be created.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
