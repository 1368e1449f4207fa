/*
 * Calls the static Tools helpers in process. getElement picks a plus-separated field and fits it
 * to a width. The two loaders read a config file into one line or into a list.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace ENG_Builder.Tests
{
    /// <summary>
    /// The rules the jobs rest on, called directly on Tools.
    /// </summary>
    public class ToolsTests
    {
        /// <summary>
        /// Index 0 and index 1 both give the first field, and 2 gives the second. An index past the
        /// last field gives an empty field padded to the length, as in "  ". A longer field is cut,
        /// so "ABCDEF" becomes "ABC". A shorter one is padded on the right with 'R' ("C00") and on
        /// the left with 'L' ("00C"). Length -1 keeps the whole field, and a '\0' fill leaves a
        /// short field unpadded.
        /// </summary>
        [Theory]
        [InlineData("AB+C+DE", 2, -1, '\0', '\0', "C")]
        [InlineData("AB+C+DE", 3, -1, '\0', '\0', "DE")]
        [InlineData("AB+C+DE", 0, -1, '\0', '\0', "AB")]
        [InlineData("AB+C", 3, 2, ' ', 'L', "  ")]
        [InlineData("ABCDEF+C", 1, 3, ' ', 'R', "ABC")]
        [InlineData("AB+C", 2, 3, '0', 'R', "C00")]
        [InlineData("AB+C", 2, 3, '0', 'L', "00C")]
        [InlineData("AB+C", 2, 3, '\0', '\0', "C")]
        [InlineData("ABCDEF", 1, -1, ' ', 'R', "ABCDEF")]
        public void GetElementWalksCutsAndPads(string configLine, int elementIndex, int length, char fillChar, char alignment, string expected)
        {
            Assert.Equal(expected, Tools.getElement(configLine, elementIndex, length, fillChar, alignment));
        }

        static string configFile(string text)
        {
            // GetTempFileName creates an empty file with a unique name, and the text then
            // overwrites it.
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return fileName;
        }

        [Fact]
        public void SingleEntryLoaderSkipsCommentsAndReadsCrlfAsLf()
        {
            string lf = null, crlf = null;
            // The comment line is skipped. The CRLF file gives the same string as the LF file, so
            // no trailing carriage return is kept.
            Assert.True(Tools.loadSingleEntryConfigFile(configFile("# receiver+reference\nABCDE+REF\n"), ref lf));
            Assert.True(Tools.loadSingleEntryConfigFile(configFile("# receiver+reference\r\nABCDE+REF\r\n"), ref crlf));
            Assert.Equal("ABCDE+REF", lf);
            Assert.Equal(lf, crlf);
        }

        [Fact]
        public void CollectionLoaderSkipsCommentsAndBlankLinesAndReadsCrlfAsLf()
        {
            foreach (string nl in new[] { "\n", "\r\n" })
            {
                ArrayList lines = new ArrayList();
                // The blank line between the entries is dropped for both line endings.
                Assert.True(Tools.loadConfigCollectionFromConfigFile(configFile("# EFC" + nl + "txt+A" + nl + nl + "*+B" + nl), ref lines));
                Assert.Equal(new[] { "txt+A", "*+B" }, lines.ToArray());
            }
        }

        [Fact]
        public void LoadersRefuseAMissingFile()
        {
            string line = null;
            ArrayList lines = new ArrayList();
            // The fresh GUID name means the file does not exist. Both loaders report this by
            // returning false rather than throwing.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.False(Tools.loadSingleEntryConfigFile(missing, ref line));
            Assert.False(Tools.loadConfigCollectionFromConfigFile(missing, ref lines));
        }
    }
}
