// Tracks the engine's out-of-process host (NMDllhost): which instances run, which one a job started,
// and ends that one when the job is done with it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellemex.Recode.JobManager
{
    public static class ProcessExtensions
    {
        private const string HostProcessName = "NMDllhost";

        /// <summary>
        /// Process ids of the engine hosts running now.
        /// </summary>
        public static IList<int> CurrentNMDllhost()
        {
            var ids = new List<int>();
            foreach (var process in Process.GetProcessesByName(HostProcessName))
            {
                ids.Add(process.Id);
                process.Dispose();
            }
            return ids;
        }

        /// <summary>
        /// Id of an engine host that was not running when <paramref name="previousIds"/> was taken, i.e. the
        /// one started since; 0 if there is none.
        /// </summary>
        public static int NewCreateNMDllHost(IList<int> previousIds)
        {
            var known = previousIds ?? new List<int>();
            return CurrentNMDllhost().FirstOrDefault(id => !known.Contains(id));
        }

        /// <summary>
        /// Ends the engine host with the given id; any other process with that id is left alone.
        /// </summary>
        public static void KillNMDllHostById(int id)
        {
            if (id == 0)
            {
                return;
            }
            try
            {
                using (var process = Process.GetProcessById(id))
                {
                    if (string.Equals(process.ProcessName, HostProcessName, StringComparison.OrdinalIgnoreCase) && !process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
            }
            catch (ArgumentException)
            {
                // the host has already ended
            }
            catch (InvalidOperationException)
            {
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }
    }
}
