/*
 * Each test starts the program in its own process, so the static state Main keeps never carries
 * over from one run to the next. Run, WorkFolder and Switches are shared with the mail tests.
 * names lists a folder in ordinal order, so the abstract, whose name ends in 001, comes first.
 * readAbstract relies on that order. It splits the abstract at apostrophes and maps each EFC
 * segment back to its source file through the text WorkFolder wrote into that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ENG_Builder.Tests
{
    /// <summary>
    /// Runs the built ENG-Builder.dll as a user does, on the sample config files and a temporary
    /// working folder, and checks its output, exit code and files.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is resolved once, when the class is first used, and every path that config() builds
        /// rests on it.
        /// </summary>
        static readonly string configFolder = findConfigFolder();

        /// <summary>
        /// Walks up from the test output folder until it reaches a folder that holds a config
        /// subfolder. If no folder up to the root has one, dir turns null and the next check
        /// throws, so the class fails to load.
        /// </summary>
        static string findConfigFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "config")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "config");
        }

        /** run ENG-Builder.dll in a child process, Main keeps its state in static fields */
        internal static (int exitCode, string output) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The dll is found next to the test assembly and goes to the dotnet host as its first
            // argument. ArgumentList passes each switch as a single argument, so quotes and spaces
            // in values reach the program as written.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ENG-Builder.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // child while the parent waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        /** working folder "wd" inside a new temporary folder, each file holding "data of " and its name */
        internal static string WorkFolder(params string[] files)
        {
            // Each call makes a new, uniquely named temporary folder, so tests share no files. wd
            // sits one level below it, which lets a test put files such as efc.cfg next to wd and
            // check that nothing else appears there.
            string wd = Path.Combine(Directory.CreateTempSubdirectory("eng").FullName, "wd");
            Directory.CreateDirectory(wd);
            foreach (string file in files)
            {
                // The text lets the tests trace a renamed file back to its source name: a.txt
                // holds "data of a.txt".
                File.WriteAllText(Path.Combine(wd, file), "data of " + file);
            }
            return wd;
        }

        /// <summary>
        /// Gives one switch per segment config, each pointing at the sample file. efcFile replaces
        /// only the EFC config, and null keeps the sample.
        /// </summary>
        internal static string[] Switches(string wd, string efcFile = null)
        {
            return new[] { "/WD:" + wd, "/UNB:" + config("UNB"), "/UNH:" + config("UNH"), "/MID:" + config("MID"),
                           "/SDE:" + config("SDE"), "/RDE:" + config("RDE"), "/EFC:" + (efcFile ?? config("EFC")) };
        }

        static string config(string segment)
        {
            return Path.Combine(configFolder, segment + ".cfg");
        }

        static string[] names(string folder)
        {
            // Returns bare names in ordinal order, so the result does not depend on culture or on
            // the order the file system lists entries.
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /** the abstract's segments, and each EFC segment by the original name of the file renamed to its sequence */
        static (string[] segments, Dictionary<string, string> efcByFile) readAbstract(string wd)
        {
            // The first name is the abstract, for example ENG...003001. Dropping its last three
            // characters leaves the base that every renamed file shares.
            string abstractFile = names(wd)[0];
            string baseName = abstractFile.Substring(0, abstractFile.Length - 3);
            // Segments end with an apostrophe, so the split leaves an empty last entry.
            string[] segments = File.ReadAllText(Path.Combine(wd, abstractFile)).Split('\'');
            // For a segment starting "EFC+002", characters 4 to 6 give "002", the suffix of a
            // renamed file. That file's text, minus "data of ", is the source name used as the
            // key. ToDictionary throws if two segments lead to the same name.
            Dictionary<string, string> efcByFile = segments.Where(s => s.StartsWith("EFC+")).ToDictionary(
                s => File.ReadAllText(Path.Combine(wd, baseName + s.Substring(4, 3))).Substring("data of ".Length));
            return (segments, efcByFile);
        }

        [Fact]
        public void NoSwitchesPrintsTheBanner()
        {
            var (exitCode, output) = Run();
            Assert.Equal(0, exitCode);
            Assert.Contains("ENG-Builder v1.01 (c) 2010 J. Doe", output);
            Assert.Contains("Try /i for info", output);
        }

        [Theory]
        [InlineData("/i", "Released under GPL v2 or later", "Try /h for more help.")]
        [InlineData("/h", "/WD:Full_Path_To_Current_Working_Directory (", "/EFC:Full_Path_To_EFC_Config_file")]
        public void InfoAndHelpBuildNothing(string info, string firstText, string secondText)
        {
            string wd = WorkFolder("a.txt");
            // The info switch comes after a complete valid set. Exit code 255 and an untouched
            // folder show that /i and /h stop the run before anything is built.
            var (exitCode, output) = Run(Switches(wd).Append(info).ToArray());
            Assert.Equal(255, exitCode);
            Assert.Contains(firstText, output);
            Assert.Contains(secondText, output);
            Assert.Equal(new[] { "a.txt" }, names(wd));
        }

        [Fact]
        public void BuildsTheAbstractAndRenamesTheFilesInsideTheWorkingFolder()
        {
            string wd = WorkFolder("a.txt", "b.png");
            var (exitCode, output) = Run(Switches(wd));
            Assert.Equal(0, exitCode);
            // Two sources plus the abstract make three files. The parent holding only wd shows
            // that nothing is written outside it.
            Assert.Contains("Everything went fine so far, renamed 2 file(s) and added abstract !", output);
            Assert.Equal(new[] { "wd" }, names(Path.GetDirectoryName(wd)));

            string[] files = names(wd);
            string baseName = files[0].Substring(0, files[0].Length - 3);
            Assert.Matches(@"^ENG\d{12}ABCDE003$", baseName);
            // The files differ only in their suffixes 001 to 003, and the abstract takes 001.
            Assert.Equal(new[] { baseName + "001", baseName + "002", baseName + "003" }, files);

            var (segments, efcByFile) = readAbstract(wd);
            // The final empty string is the text after the closing apostrophe.
            Assert.Equal(new[] { "UNB", "UNH", "MID", "SDE", "RDE", "EFC", "EFC", "TOT", "UNT", "UNZ", "" },
                         segments.Select(s => s.Split('+')[0]));
            Assert.StartsWith("UNB+UNOA:2+SENDER01:OD:SROUTE+RECEIVER01:OD:RROUTE+", segments[0]);
            // The reference is whatever UNH carries, and UNT and UNZ must repeat it.
            string reference = segments[1].Split('+')[1];
            Assert.Equal("UNH+" + reference + "+ENGDAT:002:001:OD:VDA01+1:C", segments[1]);
            // MID carries 17 characters of the base name starting after ENG: the twelve digits and
            // ABCDE, without the 003.
            Assert.Matches(@"^MID\+" + baseName.Substring(3, 17) + @"\+\d{6}:\d{4}\+REF0001$", segments[2]);
            Assert.StartsWith("SDE+S0001:Sender Ltd.:", segments[3]);
            Assert.StartsWith("RDE+R0001:Receiver Inc.:", segments[4]);
            // The EFC numbers match the renamed files, but which source gets which number is not
            // fixed, so the checks below look the segments up by name.
            Assert.Equal(new[] { "EFC+002", "EFC+003" }, segments.Skip(5).Take(2).Select(s => s.Substring(0, 7)));
            Assert.Matches(@"^EFC\+00[23]:a\.txt::\+TXT:Text document:1\.0\+ASC:Plain text\+", efcByFile["a.txt"]);
            Assert.Matches(@"^EFC\+00[23]:b\.png::\+UNK:Other file:1\.0\+BIN:Unknown type\+", efcByFile["b.png"]);
            Assert.Equal("TOT+000003:PCE", segments[7]);
            // UNT counts the 8 segments from UNH to UNT inclusive: UNH, MID, SDE, RDE, two EFC,
            // TOT and UNT.
            Assert.Equal("UNT+000008:" + reference, segments[8]);
            Assert.Equal("UNZ+000001:" + reference, segments[9]);
        }

        [Theory]
        [InlineData("/WD:", "Working directory not valid !")]
        [InlineData("/UNB:", "Error reading UNB configuration !")]
        [InlineData("/EFC:", "Error reading EFC configuration !")]
        public void RefusesBadSwitches(string bad, string message)
        {
            string wd = WorkFolder("a.txt");
            // This path next to wd is never created, so the replaced switch points at nothing.
            string value = Path.Combine(Path.GetDirectoryName(wd), "missing");
            if (bad == "/EFC:")
            {
                // For EFC the file exists but holds only a comment, so reading it succeeds yet
                // yields no entries.
                value = Path.Combine(Path.GetDirectoryName(wd), "efc.cfg");
                File.WriteAllText(value, "# comment lines alone\n");
            }
            // Only the switch with the bad prefix is replaced. Every other switch stays valid,
            // which ties the message to that one switch.
            var (exitCode, output) = Run(Switches(wd).Select(s => s.StartsWith(bad) ? bad + value : s).ToArray());
            Assert.Equal(255, exitCode);
            Assert.Contains(message, output);
            Assert.Equal(new[] { "a.txt" }, names(wd));
        }

        [Fact]
        public void EmptyWorkingFolderBuildsNothing()
        {
            string wd = WorkFolder();
            var (exitCode, output) = Run(Switches(wd));
            Assert.Equal(255, exitCode);
            Assert.Contains("No source files found !", output);
            Assert.Empty(names(wd));
        }

        [Fact]
        public void EfcDataComesFromTheLastExtensionMatchElseTheStarLineElseIsEmpty()
        {
            string wd = WorkFolder("a.txt", "b.png");
            string efcFile = Path.Combine(Path.GetDirectoryName(wd), "efc.cfg");
            // txt matches two lines and the later one, BBB, wins. png matches nothing, so the *
            // line, STA, applies.
            File.WriteAllText(efcFile, "# EFC\ntxt+AAA\n*+STA\ntxt+BBB\n");
            Assert.Equal(0, Run(Switches(wd, efcFile)).exitCode);
            Dictionary<string, string> efcByFile = readAbstract(wd).efcByFile;
            // The chosen value fills only the field after the name, and all other fields stay
            // empty.
            Assert.EndsWith(":a.txt::+BBB::+:+::+:++::::+", efcByFile["a.txt"]);
            Assert.EndsWith(":b.png::+STA::+:+::+:++::::+", efcByFile["b.png"]);

            wd = WorkFolder("b.png");
            // With no * line, a file that matches no extension is still listed, with every field
            // empty.
            File.WriteAllText(efcFile, "txt+AAA\n");
            Assert.Equal(0, Run(Switches(wd, efcFile)).exitCode);
            efcByFile = readAbstract(wd).efcByFile;
            Assert.EndsWith(":b.png::+::+:+::+:++::::+", efcByFile["b.png"]);
        }

        [Fact]
        public void LongFileNamesAreCutTo105CharactersInThreeParts()
        {
            // The first name is 109 characters long. It is cut into three 35-character parts, a, b
            // and c, and ".txt" is dropped. The second name is 41 characters long, so it gives a,
            // then "b.txt", then an empty part.
            string a = new string('a', 35), b = new string('b', 35), c = new string('c', 35);
            string wd = WorkFolder(a + b + c + ".txt", a + "b.txt");
            Assert.Equal(0, Run(Switches(wd)).exitCode);
            Dictionary<string, string> efcByFile = readAbstract(wd).efcByFile;
            Assert.Matches(@"^EFC\+00[23]:" + a + ":" + b + ":" + c + @"\+TXT:", efcByFile[a + b + c + ".txt"]);
            Assert.Matches(@"^EFC\+00[23]:" + a + @":b\.txt:\+TXT:", efcByFile[a + "b.txt"]);
        }
    }
}
