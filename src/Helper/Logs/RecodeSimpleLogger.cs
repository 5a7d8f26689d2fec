/*
 * Writes timestamped lines to a per-session log file in the user log folder. The file is opened
 * lazily by the first WriteLine, which calls StartLogging to create it. StartLogging then writes a
 * header with the command line, Windows version, CPU count, component file versions and the
 * license limitation dump. Writes go through lockObj; if the file cannot be opened, WriteLine
 * drops the message and the next call tries again.
 */
using System;
using System.IO;
using System.Windows;

using Ellemex.Recode.Utilities;
using System.Diagnostics;
using System.Reflection;

namespace Ellemex.Recode.Helper.Logs
{
    public class RecodeSimpleLogger // deliberately not Singleton
    {
        private StreamWriter _textStream;
        private object lockObj = new object();
        /// <summary>
        /// Returns true only when the stream was created and the file exists; any exception leaves
        /// _textStream null and returns false.
        /// </summary>
        private bool StartLogging(string[] args)
        {
            try
            {
                string outputFile = Path.Combine(Utils.GetUserLogFolderPath(), "RecodeLastSession.log");
                if (File.Exists(outputFile))
                {
                    try
                    {
                        File.Delete(outputFile);
                    }
                    catch (Exception)
                    {
                        // When the previous session log cannot be deleted, the first unused
                        // numbered name is taken instead: RecodeLastSession0.log, then
                        // RecodeLastSession1.log, and so on.
                        int counter = 0;
                        do
                        {
                            outputFile = Path.Combine(Utils.GetUserLogFolderPath(), "RecodeLastSession" + counter + ".log");
                            if (!File.Exists(outputFile))
                            {
                                break;
                            }
                            counter++;
                        } while (true);
                    }
                }
                _textStream = File.CreateText(outputFile);
                bool retVal = (null != _textStream) && File.Exists(outputFile);
                if (retVal)
                {
                    string cmdLine = String.Empty;
                    if (null != args)
                    {
                        foreach (string arg in args)
                        {
                            cmdLine += (" " + arg);
                        }
                        // This nested WriteLine re-enters lockObj on the same thread, which lock
                        // allows, and finds _textStream already set, so it writes directly; the
                        // command line is logged only when args is not null.
                        WriteLine(String.Format("Current Recode session has started with command line arguments: '{0}'", cmdLine));
                    }
                    string recode = Assembly.GetExecutingAssembly().Location;
                    string appFolder = Path.GetDirectoryName(recode);
                    string pttDll = Path.Combine(appFolder, "PTT\\NMTTranscoder.dll");
                    string smcDll = Path.Combine(appFolder, "SMC\\EllemexDigital.dll");

                    WriteLine(string.Format("Windows: {0}, {1}bit, CPU {2}-core",
                        Environment.OSVersion.VersionString,
                        Environment.Is64BitOperatingSystem ? 64 : 32,
                        Environment.ProcessorCount));
                    AddFileVersion("Recode", recode);
                    AddFileVersion("PTT", pttDll);
                    AddFileVersion("SMC", smcDll);

                    DumpInvalidLimitations();
                }
                return retVal;
            }
            catch (Exception)
            {
                _textStream = null;
                return false;
            }
        }

        public void DumpInvalidLimitations()
        {
            // Does nothing before logging has started; each limitation line is indented by two
            // spaces and the block ends with a blank line.
            if (null != _textStream)
            {
                lock (lockObj)
                {
                    _textStream.WriteLine("Current state:");
                    LicenseHelper.DumpLimitations
                        ((string line) =>
                         {
                             _textStream.WriteLine("  " + line);                             
                         });
                    _textStream.WriteLine(); // emtry line
                    _textStream.Flush();
                }
            }
        }

        /// <summary>
        /// Writes nothing for a missing file, and any error reading version information is
        /// swallowed.
        /// </summary>
        private void AddFileVersion(string title, string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    WriteLine(string.Format("{0} version: '{1}'", title, FileVersionInfo.GetVersionInfo(path).FileVersion));
                }
            }
            catch (Exception) { }
        }
        public void WriteLine(string message, bool flushImmediately = true)
        {
            lock (lockObj)
            {
                if (null == _textStream)
                {
                    // Starting the log needs Application.Current to be the App instance, whose
                    // command-line arguments go into the header.
                    if (false == StartLogging((Application.Current as App).CommandLineArgs))
                    {
                        return;
                    }
                }
            }
            lock (lockObj)
            {
                // Each line is prefixed with DateTime.Now in the current culture's default format;
                // passing false for flushImmediately leaves the text buffered until a later flush.
                _textStream.WriteLine(string.Format ("{0} {1}", DateTime.Now, message));
                if (flushImmediately)
                {
                    _textStream.Flush();
                }
            }
        }

        public bool IsLoggingActive { get { return null != _textStream; } }

        public void WriteException(Exception ex)
        {
            WriteLine("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!\n" +
                EncodingJobsLog.GetExceptionInfo(ex) + "\n" +
                "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!\n");
        }

        public void Flush()
        {
            if (null != _textStream)
            {
                _textStream.Flush();
            }
        }
    }
}
