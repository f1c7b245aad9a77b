/*
 * Runs the built LargeFileSplitter.exe as a separate process with quoted key=value arguments, then
 * asserts on the files it writes and what it prints. xUnit makes a new instance for each test, so
 * the constructor gives every test its own temporary folder: a 25-line data file plus empty out
 * and log folders. Dispose removes that folder afterwards. On Mono the program is launched through
 * the mono command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace JALNOTIA.Tools.LargeFileSplitter.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The program is expected to sit beside the test assembly in the base directory.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LargeFileSplitter.exe");
        /// <summary>
        /// A random folder name keeps tests that run at the same time from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _data;
        private readonly string _out;
        private readonly string _log;

        public ProgramTests()
        {
            _data = Path.Combine(_folder, "data.txt");
            // CreateDirectory also creates _folder itself, and FullName gives the absolute path
            // passed to the program.
            _out = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;
            _log = Directory.CreateDirectory(Path.Combine(_folder, "log")).FullName;
            // With 25 lines, a block size of 10 gives blocks of 10, 10 and 5 lines.
            File.WriteAllLines(_data, Enumerable.Range(1, 25).Select(i => $"line {i}"));
        }

        /// <summary>
        /// The recursive delete also removes any copied exe, config, logs and error files.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        // Runs the program with standard input closed, so that no wait for a key can hang a test.
        private static string Run(string exe, params string[] args)
        {
            // Quoting each argument keeps paths that contain spaces as one argument.
            var arguments = string.Join(" ", args.Select(a => $"\"{a}\""));
            // The Mono.Runtime type exists only under Mono; there the exe path becomes the first
            // argument to the mono launcher.
            var mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? $"\"{exe}\" {arguments}" : arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                // Output is read asynchronously before waiting, so a full output pipe cannot stall
                // the child while this method waits.
                var output = process.StandardOutput.ReadToEndAsync();
                // Allows 60 seconds; a timeout fails the test instead of hanging it.
                Assert.True(process.WaitForExit(60000), "the program did not end");
                return output.Result;
            }
        }

        /// <summary>
        /// Returns bare names, sorted so that array comparisons do not depend on listing order.
        /// GetFileSystemEntries also lists folders.
        /// </summary>
        private static string[] Files(string folder, string pattern = "*") =>
            Directory.GetFileSystemEntries(folder, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void Split_WritesNumberedBlocksInOrderAndRunLog()
        {
            // 25 lines in blocks of 10 give three files, numbered from 1 with eight digits after
            // the input's base name.
            Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=10");

            Assert.Equal(new[] {"data_00000001.txt", "data_00000002.txt", "data_00000003.txt"}, Files(_out));
            Assert.Equal(Enumerable.Range(1, 10).Select(i => $"line {i}"), File.ReadAllLines(Path.Combine(_out, "data_00000001.txt")));
            Assert.Equal(Enumerable.Range(11, 10).Select(i => $"line {i}"), File.ReadAllLines(Path.Combine(_out, "data_00000002.txt")));
            Assert.Equal(Enumerable.Range(21, 5).Select(i => $"line {i}"), File.ReadAllLines(Path.Combine(_out, "data_00000003.txt")));
            // The run log is named after the input file name plus a suffix; Single requires that
            // exactly one exists.
            var log = File.ReadAllText(Directory.GetFiles(_log, "data.txt_*.log").Single());
            Assert.Contains("Start splitting file.", log);
            Assert.Contains("3 output files created.", log);
            Assert.Contains("Elapsed time:", log);

            // For each encoding, the data is rewritten with non-ASCII text and split into blocks
            // of 2. The first block is then read back in the same encoding, so the output must
            // keep the input's encoding. That first block overwrites the earlier run's file of the
            // same name.
            foreach (var encoding in new[] {Encoding.GetEncoding(28591), Encoding.Unicode})
            {
                File.WriteAllLines(_data, new[] {"café", "naïve", "über"}, encoding);
                Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=2");
                Assert.Equal(new[] {"café", "naïve"}, File.ReadAllLines(Path.Combine(_out, "data_00000001.txt"), encoding));
            }
        }

        [Fact]
        public void OutputFirstNBlocks_WritesOnlyTheFirstBlocksWithGivenExtension()
        {
            // Without the limit, blocks of 10 would give three files. The extension is given
            // without a dot.
            Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=10",
                "OutputFirstNBlocks=2", "OutputFileExtension=part");

            Assert.Equal(new[] {"data_00000001.part", "data_00000002.part"}, Files(_out));
        }

        [Fact]
        public void ConfigFile_GivesSettingsThatArgumentsOverride()
        {
            // Copying the exe into its own folder means the config file beside it affects only
            // this copy.
            var app = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            var other = Directory.CreateDirectory(Path.Combine(_folder, "other")).FullName;
            var exe = Path.Combine(app, "LargeFileSplitter.exe");
            File.Copy(Exe, exe);
            // The config file sits at the exe path plus ".config" and supplies OutputFolder,
            // LogFolder and BlockSize through appSettings.
            File.WriteAllText(exe + ".config", $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""OutputFolder"" value=""{_out}"" />
    <add key=""LogFolder"" value=""{_log}"" />
    <add key=""BlockSize"" value=""10"" />
  </appSettings>
</configuration>");

            // OutputFolder on the command line must override the config value; LogFolder and
            // BlockSize still come from the config.
            Run(exe, $"FileToSplit={_data}", $"OutputFolder={other}");

            // Three files show that BlockSize 10 was read from the config, and the empty _out
            // shows the override won.
            Assert.Equal(3, Files(other).Length);
            Assert.Empty(Files(_out));
            Assert.Single(Files(_log, "*.log"));

            // Setting the configured BlockSize to a non-integer must produce an error file named
            // after the input file.
            File.WriteAllText(exe + ".config", File.ReadAllText(exe + ".config").Replace("\"10\"", "\"x\""));
            Run(exe, $"FileToSplit={_data}", $"OutputFolder={other}");
            Assert.Contains("Please provide an integer value for argument BlockSize", File.ReadAllText(Directory.GetFiles(_log, "data.txt_*.error").Single()));
        }

        [Fact]
        public void ArgumentErrors_WithValidLogFolder_GoToErrorFile()
        {
            // A missing input file and a bad BlockSize are given together, so both errors must end
            // up in the same error file.
            Run(Exe, "FileToSplit=absent.txt", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=x");

            var errors = File.ReadAllText(Directory.GetFiles(_log, "absent.txt_*.error").Single());
            Assert.Contains("absent.txt does not exist.", errors);
            Assert.Contains("Please provide an integer value for argument BlockSize", errors);
            Assert.Empty(Files(_out));
        }

        [Fact]
        public void ArgumentErrors_WithoutLogFolder_AreShownOnConsole()
        {
            // Without LogFolder, the argument errors are expected on standard output, along with
            // the banner and the closing prompt.
            var output = Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", "OutputFirstNBlocks=x");

            Assert.Contains("JALNOTIA", output);
            Assert.Contains("There were errors:", output);
            Assert.Contains("Argument LogFolder is not provided.", output);
            Assert.Contains("Please provide an integer value for argument OutputFirstNBlocks", output);
            Assert.Contains("Press any key to close this window.", output);
            Assert.Empty(Files(_out));
        }

        [Fact]
        public void SplitError_IsLoggedAndWritesAppErrorFile()
        {
            // A folder with the first block's name makes writing that block fail.
            Directory.CreateDirectory(Path.Combine(_out, "data_00000001.txt"));

            Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=10");

            var log = File.ReadAllText(Directory.GetFiles(_log, "*.log").Single());
            Assert.Contains("Errors:", log);
            // The file name must appear after the "Errors:" heading, not only earlier in the log.
            Assert.Contains("data_00000001.txt", log.Substring(log.IndexOf("Errors:", StringComparison.Ordinal)));
            Assert.DoesNotContain("output files created.", log);
            // The split failure also writes an app_*.error file into the output folder.
            Assert.Contains("data_00000001.txt", File.ReadAllText(Directory.GetFiles(_out, "app_*.error").Single()));
        }

        [Fact]
        public void ShowOutput_ShowsProgressOnConsoleAndWritesNoLog()
        {
            // The bare "showoutput" flag sends progress to the console, and no log is written to
            // the log folder.
            var output = Run(Exe, $"FileToSplit={_data}", $"OutputFolder={_out}", $"LogFolder={_log}", "BlockSize=10", "showoutput");

            Assert.Contains("Large File Splitter", output);
            Assert.Contains("3 output files created.", output);
            Assert.Equal(3, Files(_out).Length);
            Assert.Empty(Files(_log));
        }
    }
}
