using System;
using System.IO;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Helper.Logs
{
    /// <summary>
    /// This class is used to record the transcode log 
    /// </summary>
    public class AutomaticTestingToolLog
    {
        private static AutomaticTestingToolLog instanse = new AutomaticTestingToolLog();

        private StreamWriter streamWriter;
        private string logPath = string.Empty;

        /// <summary>
        /// Constructure
        /// </summary>
        private AutomaticTestingToolLog()
        {

        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static AutomaticTestingToolLog Instanse
        {
            get
            {
                return instanse;
            }
        }
        /// <summary>
        /// Gets or sets the log path.
        /// </summary>
        /// <value>
        /// The log path.
        /// </value>
        public string LogPath
        {
            get
            {
                if (string.IsNullOrEmpty(logPath))
                {
                    logPath = Path.Combine(Environment.GetEnvironmentVariable("AppData"),
                                                                  @"Ellemex\Ellemex 2017\Ellemex Recode\",
                                                                  "Automatic Testing Tool Log",
                                                                  DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".log");
                }

                return logPath;
            }
        }

        /// <summary>
        /// Creates the file stream.
        /// </summary>
        public void CreateLogFile()
        {
            if (!File.Exists(LogPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                FileStream fileStream = new FileStream(LogPath, FileMode.Append);
                streamWriter = new StreamWriter(fileStream);
            }
        }

        /// <summary>
        /// Appends the file path to log.
        /// </summary>
        /// <param name="fileName">The file path.</param>
        /// <param name="type">The type.</param>
        /// <param name="hardwareAcceleration">The hardware acceleration.</param>
        /// <param name="time">The time.</param>
        public void AppendLog(string fileName, string type, string hardwareAcceleration, int time)
        {
            if (streamWriter != null)
            {
                streamWriter.WriteLine("Spend Time: [" + time / 1000 + "] sec, Type: [" + type + "], Hardware Acceleration: [" + hardwareAcceleration + "], Item Path: [" + fileName + "].");
                streamWriter.Flush();
            }
        }
    }
}
