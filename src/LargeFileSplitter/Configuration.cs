/*
 * Collects the splitter's settings in three layers, each overriding the one before: built-in
 * defaults, then appSettings when a configuration file exists, then command-line key=value
 * arguments. The public constructor chains to the private one for the first two layers, applies
 * the arguments, and then validates, so Errors and the two folder flags only have meaning after
 * construction. Validation records every problem as a line in Errors instead of stopping at the
 * first one, and Valid is true only when nothing was written there. Log renders the resolved
 * values for the report.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace JALNOTIA.Tools.LargeFileSplitter
{
    public class Configuration
    {
        internal string ReportTitle { get; set; }
        internal string FileToSplit { get; set; }
        internal string OutputFolder { get; set; }
        /// <summary>
        /// Set false by ValidateParameters when LogFolder is missing or does not exist. Program and
        /// Report read it to decide whether errors can be written into the log folder.
        /// </summary>
        internal bool OutputFolderValid { get; set; }
        internal string LogFolder { get; set; }
        internal bool LogFolderValid { get; set; }
        /// <summary>
        /// Null means a supplied value failed to parse as an integer, and ValidateParameters
        /// reports that as an error.
        /// </summary>
        internal int? BlockSize { get; set; }
        /// <summary>
        /// The default is -1. Only a positive value limits how many pieces are written, so zero or
        /// any negative value means the whole file is split.
        /// </summary>
        internal int? OutputFirstNBlocks { get; set; }
        internal string OutputFileExtension { get; set; }
        internal bool ShowOutput { get; set; }
        /// <summary>
        /// Created only by the argument constructor, so it stays null if only the private
        /// constructor has run.
        /// </summary>
        internal StringBuilder Errors { get; }
        internal bool Valid => Errors.Length == 0;

        private Configuration()
        {
            BlockSize = 100000;
            OutputFirstNBlocks = -1;
            ReportTitle = "Large File Splitter";

            // appSettings are read only when the application's configuration file exists. An empty
            // or missing key leaves the default, or null, in place.
            if (File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["FileToSplit"]))
                    FileToSplit = ConfigurationManager.AppSettings["FileToSplit"];
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["OutputFolder"]))
                    OutputFolder = ConfigurationManager.AppSettings["OutputFolder"];
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["LogFolder"])) 
                    LogFolder = ConfigurationManager.AppSettings["LogFolder"];
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["BlockSize"]))
                    BlockSize = int.TryParse(ConfigurationManager.AppSettings["BlockSize"], out int i) ? i : (int?) null;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["OutputFirstNBlocks"])) 
                    OutputFirstNBlocks = int.TryParse(ConfigurationManager.AppSettings["OutputFirstNBlocks"], out int i) ? i : (int?) null;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["OutputFileExtension"])) 
                    OutputFileExtension = ConfigurationManager.AppSettings["OutputFileExtension"];
            }
        }
            
        internal Configuration(string[] args) : this()
        {
            Errors = new StringBuilder();
            foreach (var arg in args)
            {
                // Keys are matched case-insensitively. Only arguments with exactly one '=' are
                // applied, so a value that itself contains '=' is ignored.
                var s = arg.Split('=');
                // A bare token with no '=' is a flag. showoutput is the only flag recognised, and
                // other bare tokens are ignored.
                if (s.Length == 1)
                    if (s[0].ToLower() == "showoutput")
                        ShowOutput = true;
                if (s.Length != 2) continue;
                switch (s[0].ToLower())
                {
                    case "filetosplit":
                        FileToSplit = s[1];
                        break;
                    case "outputfolder":
                        OutputFolder = s[1];
                        break;
                    case "logfolder":
                        LogFolder = s[1];
                        break;
                    case "blocksize":
                        BlockSize = int.TryParse(s[1], out int i) ? i : (int?) null;
                        break;
                    case "outputfirstnblocks":
                        OutputFirstNBlocks = int.TryParse(s[1], out i) ? i : (int?) null;
                        break;
                    case "outputfileextension":
                        OutputFileExtension = s[1];
                        break;
                }
            }
            // Validation runs after all arguments are applied, so it sees the final merged values.
            ValidateParameters();
        }

        public StringBuilder Log()
        {
            var log = new StringBuilder();
            log.AppendLine("\tFileToSplit         : " + FileToSplit);
            log.AppendLine("\tOutputFolder        : " + OutputFolder);
            log.AppendLine("\tLogFolder           : " + LogFolder);
            log.AppendLine($"\tBlockSize           : {BlockSize}");
            // The limit line is left out for the default -1 or any other non-positive value, since
            // those mean no limit.
            if (OutputFirstNBlocks!=null && OutputFirstNBlocks>0)
                log.AppendLine($"\tOutputFirstNBlocks  : {OutputFirstNBlocks}");
            log.AppendLine("\tOutputFileExtension : " + OutputFileExtension);
            log.AppendLine();
            return log;
        }

        /// <summary>
        /// Appends one message for each failed check and keeps going, so the caller sees every
        /// problem at once. Both folder flags start true and are cleared one by one.
        /// </summary>
        private void ValidateParameters()
        {
            OutputFolderValid = true;
            LogFolderValid = true;

            if (string.IsNullOrEmpty(FileToSplit))
                Errors.AppendLine("Argument FileToSplit is not provided.");
            else
            {
                if (!File.Exists(FileToSplit))
                    Errors.AppendLine("LocalPath " + FileToSplit + " does not exist.");
                else
                {
                    // Defaults the output extension to the input file's own extension without the
                    // dot, so big.csv gives csv. This only happens when the input file exists, so
                    // a missing input leaves the extension null.
                    if (OutputFileExtension == null)
                    {
                    var f = new FileInfo(FileToSplit);
                    OutputFileExtension = f.Extension.Replace(".", "");
                    }

                }
            }

            if (string.IsNullOrEmpty(OutputFolder))
            {
                Errors.AppendLine("Argument OutputFolder is not provided.");
                OutputFolderValid = false;
            }
            else if (!Directory.Exists(OutputFolder))
            {
                Errors.AppendLine("OutputFolder " + OutputFolder + " does not exist.");
                OutputFolderValid = false;
            }
            
            if (string.IsNullOrEmpty(LogFolder))
            {
                Errors.AppendLine("Argument LogFolder is not provided.");
                LogFolderValid = false;
            }
            else if (!Directory.Exists(LogFolder))
            {
                Errors.AppendLine("LogFolder " + LogFolder + " does not exist.");
                LogFolderValid = false;
            }

            // These two can only be null after a failed parse, because both start with non-null
            // defaults.
            if (BlockSize == null)
                Errors.AppendLine("Please provide an integer value for argument BlockSize");
            if (OutputFirstNBlocks == null)
                Errors.AppendLine("Please provide an integer value for argument OutputFirstNBlocks");          
        }
    }
}
