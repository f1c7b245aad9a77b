/*
 * Collects progress and errors from a run and presents them either on the console or in files,
 * depending on ShowOutput when the report is constructed. In file mode, lines build up in an
 * in-memory log that End writes to the log folder; when there are errors, End also writes an error
 * file to the output folder. In console mode, lines are printed at once, and End shows the errors
 * and waits for Enter. The constructor records the start time and emits the header. ShowErrors can
 * also be called on its own for configuration failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace JALNOTIA.Tools.LargeFileSplitter
{
    internal class Report
    {
        private const int ConsoleWidth = 70;
        private readonly DateTime _processStart;
        private DateTime _processEnd;
        private readonly bool _showOutput;
        private readonly StringBuilder _log;
        // ReSharper disable once MemberCanBePrivate.Global
        public List<string> Errors;
        private Configuration _configuration;
        private string _outputFolder;
        private string _logFolder;

        internal Report(Configuration configuration)
        {
            _configuration = configuration;
            Errors = new List<string>();
            _log = new StringBuilder();
            _showOutput = configuration.ShowOutput;
            _outputFolder = configuration.OutputFolder;
            _logFolder = configuration.LogFolder;
            _processStart = DateTime.Now;
            ShowHeader(configuration);
        }

        /// <summary>
        /// Reads _processEnd, which is set only by End and ShowFooter. For example, 1 h 2 min 5 s
        /// gives "0 days, 1 hours, 2 minutes and 5 seconds."
        /// </summary>
        private string ElapsedTime()
        {
            var duration = _processEnd - _processStart;
            return $"{duration.Days} days, {duration.Hours} hours, {duration.Minutes} minutes and {duration.Seconds} seconds.";
        }

        internal void AddLogLine(string line)
        {
            // Checks the configuration's current ShowOutput, not the _showOutput value captured at
            // construction.
            if (_configuration.ShowOutput)
                Console.WriteLine(line);
            else
                _log.AppendLine(line);
        }

        private void ShowHeader(Configuration configuration)
        {
            var version = $"Version: {Assembly.GetEntryAssembly()?.GetName().Version}";
            if (_showOutput)
            {
                // Starts the banner on console row 5 and moves the cursor down two rows between
                // sections.
                Console.CursorTop = 5;
                Console.WriteLine(new string('=', ConsoleWidth));
                Console.WriteLine("JALNOTIA".CenterString(ConsoleWidth));
                Console.WriteLine(configuration.ReportTitle.CenterString(ConsoleWidth));
                Console.WriteLine(version.CenterString(ConsoleWidth));
                Console.WriteLine(new string('=', ConsoleWidth));
                Console.CursorLeft = 0;
                Console.CursorTop += 2;
                Console.WriteLine("Start: {0:d-M-yyyy (H:mm)}", _processStart);
                Console.CursorLeft = 0;
                Console.CursorTop += 2;
            }
            else
            {
                AddLogLine("Log file for " + AppDomain.CurrentDomain.FriendlyName);
                AddLogLine("");
                AddLogLine(version + " (" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + ")");
                AddLogLine("");
                AddLogLine("Program called with the following arguments:");
                AddLogLine("");
                // The settings summary is appended as a single block straight into the log buffer.
                _log.Append(_configuration.Log());
                AddLogLine("");
            }
        }

        public void End()
        {
            _processEnd = DateTime.Now;
            if (_showOutput)
            {
                ShowErrors();
                // Keeps the console window open until Enter is pressed.
                Console.ReadLine();
            }
            else
            {
                var stringBuilder = new StringBuilder();
                if (Errors.Any())
                {
                    var errors = new StringBuilder();
                    errors.AppendLine("Errors:");
                    errors.AppendLine("");
                    foreach (var error in Errors)
                        errors.AppendLine(error);
                    stringBuilder.Append(errors);
                    // The error file holds the whole log so far followed by the errors, named with
                    // a yyyyMMddHHmm timestamp.
                    File.WriteAllText(Path.Combine(_outputFolder, $"app_{DateTime.Now:yyyyMMddHHmm}.error"), _log.ToString() + errors);
                }
                stringBuilder.AppendLine($"\r\n{DateTime.Now.ToShortDateString()} {DateTime.Now:HH:mm:ss} - End");
                stringBuilder.AppendLine("");
                stringBuilder.AppendLine("Elapsed time: " + ElapsedTime());
                stringBuilder.AppendLine("");
                // The errors section, the end time and the elapsed time are added to the log
                // before it is written.
                AddLog(stringBuilder);
                // The log file is named after the input file's name plus a yyyyMMddHHmm timestamp.
                File.WriteAllText(Path.Combine(_logFolder, $"{new FileInfo(_configuration.FileToSplit).Name}_{DateTime.Now:yyyyMMddHHmm}.log"), _log.ToString());
            }
        }

        private void AddLog(StringBuilder lines)
        {
            _log.Append(lines);
        }

        /// <summary>
        /// Prints the end time, the elapsed time and a closing banner, and sets _processEnd so the
        /// elapsed time can be computed. ShowErrors calls it in console mode.
        /// </summary>
        private void ShowFooter()
        {
            _processEnd = DateTime.Now;
            Console.CursorLeft = 0;
            Console.CursorTop += 2;
            Console.WriteLine("End: {0:d-M-yyyy (H:mm)}.", _processEnd);
            Console.CursorLeft = 0;
            Console.CursorTop++;
            Console.WriteLine("Elapsed time: {0}.", ElapsedTime());
            Console.CursorLeft = 0;
            Console.CursorTop += 2;
            Console.WriteLine(new string('=', ConsoleWidth));
            Console.WriteLine("End".CenterString(ConsoleWidth));
            Console.WriteLine(new string('=', ConsoleWidth));
            Console.WriteLine("");
            Console.WriteLine("Press any key to close this window.");
        }

        public void ShowErrors()
        {
            // Nothing is printed or written when there are no errors.
            if (!Errors.Any()) return;


            if (_showOutput)
            {
                Console.WriteLine();
                Console.WriteLine("There were errors:");
                Console.WriteLine();
                foreach (var error in Errors)
                {
                    // ReSharper disable once LocalizableElement
                    Console.WriteLine("\t" + error);
                }

                Console.WriteLine();
                Console.WriteLine("Program called with the following arguments:");
                Console.WriteLine();
                Console.WriteLine(_configuration.Log());

                ShowFooter();
            }

            // The .error file is written whenever the log folder passed validation, in console
            // mode as well. It is named after the input file's name plus a timestamp to the
            // minute.
            if (_configuration.LogFolderValid)
                File.WriteAllLines(Path.Combine(_logFolder, $"{Path.GetFileName(_configuration.FileToSplit)}_{DateTime.Now:yyyyMMddHHmm}.error"), Errors);
        }
    }
}
