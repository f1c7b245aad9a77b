/*
 * Splits a text file into numbered pieces of BlockSize lines each, written to the output folder
 * with the configured extension. Invalid settings are reported through Report, and the run stops.
 * Otherwise lines are buffered and flushed each time a block fills, and any leftover lines are
 * written as a final piece. Progress and any exception message go to the Report, and its End call
 * always runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JALNOTIA.Tools.LargeFileSplitter
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Set up configuration and report
            var configuration = new Configuration(args);
            if (!configuration.Valid)
            {
                // When the log folder is unusable the errors cannot be written to disk, so console
                // output is forced on to show them.
                configuration.ShowOutput = !configuration.LogFolderValid;
                new Report(configuration) {Errors = {configuration.Errors.ToString()}}.ShowErrors();
                // ReSharper disable once LocalizableElement
                if (configuration.ShowOutput) Console.ReadKey();
                return;
            }

            var report = new Report(configuration);

            var outputFolder = configuration.OutputFolder;

            var outputFilename = Path.GetFileNameWithoutExtension(configuration.FileToSplit);
            // Pieces are named after the input file plus an eight-digit sequence number: big.csv
            // with extension csv gives big_00000001.csv, big_00000002.csv, and so on.
            var pathToNewFiles = Path.Combine(outputFolder, outputFilename + "_{0}." + configuration.OutputFileExtension);
            
            var outputFileCounter = 0;
            var outputRows = new List<string>();
            var totalOutputFiles = 0;
            report.AddLogLine($"{DateTime.Now.ToShortDateString()} {DateTime.Now:HH:mm:ss} - Start splitting file.\r\n");
            try
            {
                // Without a byte-order mark, Latin-1 passes every byte through, so the pieces keep the file's code page
                Encoding encoding;
                using (var sr = new StreamReader(configuration.FileToSplit, Encoding.GetEncoding(28591)))
                {
                    var counter = 0;
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // counter holds the lines already buffered for the current block. With
                        // BlockSize 3, lines one to three are buffered; the fourth line sees 3 and
                        // flushes them. counter is then reset to 1 to count the fourth line, which
                        // is added just below.
                        if (counter++ >= configuration.BlockSize)
                        {
                            totalOutputFiles++;
                            outputFileCounter++;
                            // CurrentEncoding reflects any byte-order mark the reader detected, so
                            // the pieces are written in that encoding.
                            File.WriteAllLines(string.Format(pathToNewFiles, outputFileCounter.ToString("D8")), outputRows, sr.CurrentEncoding);
                            outputRows.Clear();
                            // Breaking here leaves outputRows empty, so no extra trailing piece is
                            // written once the limit is reached.
                            if (configuration.OutputFirstNBlocks > 0 && outputFileCounter >= configuration.OutputFirstNBlocks) break;
                            counter = 1;
                        }
                        outputRows.Add(line);
                    }
                    // Captured before the reader is disposed, so it can be used to write the final
                    // piece.
                    encoding = sr.CurrentEncoding;
                }
                if (outputRows.Count > 0)
                {
                    totalOutputFiles++;
                    outputFileCounter++;
                    File.WriteAllLines(string.Format(pathToNewFiles, outputFileCounter.ToString("D8")), outputRows, encoding);
                }
                report.AddLogLine($"{DateTime.Now.ToShortDateString()} {DateTime.Now:HH:mm:ss} - {totalOutputFiles} output files created.");
            }
            catch (Exception ex)
            {
                // Any failure is recorded as an error message, and the run still finishes through
                // report.End.
                report.Errors.Add(ex.Message);
            }
            report.End();
        }
    }
}
