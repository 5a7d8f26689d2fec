/*
 * Receives file paths handed to the program, works out which kind of request each one is, and
 * imports the media it names. FireLaunchInfoAddingEvent classifies a path and raises
 * LaunchInfoAdding on a new thread with the kind and path. LoadFromEllemexLaunch, LoadD2DXml and
 * ParseKwikFileList each read one request format. Each imports the files with
 * AddingStrategy.Replace, and only when the license reports the application as startable.
 * GetViewModeFromXml reads the view a launch file asks for, and CloseAllDialogs closes a window's
 * owned windows.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Single shared instance; the private constructor keeps other code from creating one.
    /// </summary>
    public sealed class LaunchInfoManager
    {
        public delegate void LaunchInfoAddEventHandler(object sender, LaunchInfoArgs e);
        /// <summary>
        /// Starts with an empty handler, so raising the event works even with no subscribers.
        /// </summary>
        public event LaunchInfoAddEventHandler LaunchInfoAdding = delegate { };

        private static LaunchInfoManager instance = new LaunchInfoManager();

        private LaunchInfoManager() { }

        public static LaunchInfoManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LaunchInfoManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns at once, because classification and the event run on a new thread. Handlers are
        /// therefore called off the caller's thread and need the dispatcher to touch WPF objects.
        /// </summary>
        public void FireLaunchInfoAddingEvent(string filePath)
        {
            System.Threading.Thread FIREEventThread = new System.Threading.Thread(delegate()
            {
                var EventToBeFired = LaunchInfoAdding;
                if (EventToBeFired != null && !string.IsNullOrEmpty(filePath))
                {
                    SourceType type = SourceType.FromKwik;
                    // A path carrying the launch-import prefix is a direct launch. The prefix is
                    // cut off and the rest, which may hold several paths joined by '|', is passed
                    // on, e.g. prefix + C:\a.mp4|C:\b.mp4 gives C:\a.mp4|C:\b.mp4 for
                    // LoadFromEllemexLaunch to split.
                    if (filePath.StartsWith("/nerolaunchimportfile", StringComparison.CurrentCultureIgnoreCase))
                    {
                        type = SourceType.FromEllemexLaunch;
                        filePath = filePath.Substring("/nerolaunchimportfile".Length);
                    }
                    else
                    {
                        //Function is called from Kwik.exe or Browse
                        var fileName = Path.GetFileName(filePath);
                        // Other paths are told apart by file name, ignoring case. Names ending in
                        // .launchinfo.xml become FromD2D; everything else, including names
                        // starting with Kwik2RecodeProject, stays FromKwik.
                        if(fileName.StartsWith("Kwik2RecodeProject", StringComparison.CurrentCultureIgnoreCase))
                        {
                            //check wether the file is requested from kwik application
                            type = SourceType.FromKwik;
                        }
                        else if(fileName.EndsWith(".launchinfo.xml", StringComparison.CurrentCultureIgnoreCase))
                        {
                            type = SourceType.FromD2D;
                        }
                    }
                    LaunchInfoArgs eventArgs = new LaunchInfoArgs(type, filePath);
                    EventToBeFired(this, eventArgs);
                }
            });
            FIREEventThread.Start();
        }

        /// <summary>
        /// Imports the single path from the file's SourcePath attribute; an empty path or a missing
        /// file does nothing.
        /// </summary>
        public void LoadD2DXml(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                var xdoc = new XmlDoc(filePath);
                if (xdoc != null)
                {
                    var path = xdoc.Xml.GetAttribute("SourcePath", "");
                    var list = new List<string>();
                    list.Add(path);
                    if (App.Current.License.IsApplicationStartable(App.EllemexAppId))
                    {
                        //import after Recode startup
                        Locator.Instance.HomeVM.ImportMedia(MediaSourceType.Video | MediaSourceType.Audio | MediaSourceType.Photo | MediaSourceType.Folder, list.ToArray(), AddingStrategy.Replace);
                    }
                }
            }
        }

        public void LoadFromEllemexLaunch(string filePaths)
        {
            if (!string.IsNullOrEmpty(filePaths))
            {
                // Empty pieces are dropped, so a|b| or a||b still yields two paths.
                var files = filePaths.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (files != null && App.Current.License.IsApplicationStartable(App.EllemexAppId))
                {
                    Locator.Instance.HomeVM.ImportMedia(MediaSourceType.Video | MediaSourceType.Audio | MediaSourceType.Photo, files, AddingStrategy.Replace);
                }
            }
        }

        /// <summary>
        /// Reads the Type attribute case-insensitively with surrounding spaces ignored, so " DVD "
        /// selects the dvd case. A ripping view is chosen only if the matching
        /// LicenseHelper.ConsumeLicenseLimitation call returns true. Otherwise, and for unknown
        /// types or a missing file, the default is returned.
        /// </summary>
        public string GetViewModeFromXml(string filePath, string defaultViewMode = "MainViewMode.Undefined")
        {
            string viewMode = defaultViewMode;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                var xdoc = new XmlDoc(filePath);
                if (xdoc != null)
                {
                    var type = xdoc.Xml.GetAttribute("Type", "");
                    type = (type == null) ? type : type.Trim().ToLower();
                    switch (type)
                    {
                        case "dvd":
                            if (LicenseHelper.ConsumeLicenseLimitation(Ellemex.License.LicenseLimitationId.LIM_DE_DirectRipping))
                            {
                                viewMode = "MainViewMode.DiscRippingJobs";
                            }
                            break;
                        // bd and avchd lead to the same view but check different limitation ids.
                        case "bd":
                            if (LicenseHelper.ConsumeLicenseLimitation(Ellemex.License.LicenseLimitationId.LIM_BR_DirectRipping))
                            {
                                viewMode = "MainViewMode.BDDiscRippingJobs";
                            }
                            break;
                        case "avchd":
                            if (LicenseHelper.ConsumeLicenseLimitation(Ellemex.License.LicenseLimitationId.LIM_AVCHD_DirectRipping))
                            {
                                viewMode = "MainViewMode.BDDiscRippingJobs";
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return viewMode;
        }

        /// <summary>
        /// Closes every window owned by parentWindow; a null window does nothing.
        /// </summary>
        public static void CloseAllDialogs(System.Windows.Window parentWindow)
        {
            if (parentWindow != null)
            {
                System.Windows.WindowCollection collection = parentWindow.OwnedWindows;
                if (collection != null)
                {
                    if (collection.Count > 0)
                    {
                        foreach (System.Windows.Window child in collection)
                        {
                            child.Close();
                        }
                    }
                }
            }
        }

        public void ParseKwikFileList(string xmlfile)
        {
            if (!File.Exists(xmlfile))
            {
                Ellemex.Framework.Toolkit.Logger.Error("File does not exist: " + xmlfile.ToString());
                return;
            }

            Ellemex.Framework.Toolkit.Logger.Debug("Trying to parse the Kwik xml job description file: " + xmlfile);

            List<string> files = new List<string>();

            // A parse error is logged and not rethrown. Paths read before the error stay in the
            // list, and the import below still runs, possibly with no files.
            try
            {
                var recodeFiles = XDocument.Load(xmlfile).Descendants(KwikXML.RecodeFilesTag)
                                                         .Descendants(KwikXML.FilesTag)
                                                         .Select(recodeFile => new
                                                         {
                                                             file = recodeFile.Descendants(KwikXML.FileTag)
                                                         });

                foreach (var recodeFile in recodeFiles)
                {
                    foreach (System.Xml.Linq.XElement fileItem in recodeFile.file)
                    {
                        Uri currentFile = new Uri(fileItem.Attribute(KwikXML.PathAttribute).Value.ToString());
                        files.Add(currentFile.LocalPath);
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                Ellemex.Framework.Toolkit.Logger.Error("Could not parse file: " + xmlfile.ToString() + " because of a SecurityException!");
            }
            catch (Exception ex)
            {
                Ellemex.Framework.Toolkit.Logger.Error("Could not parse file: " + xmlfile.ToString() + " Error was: " + ex.Message);
            }

            if (App.Current.License.IsApplicationStartable(App.EllemexAppId))
            {
                //import after Recode startup
                Locator.Instance.HomeVM.ImportMedia(MediaSourceType.Video | MediaSourceType.Audio | MediaSourceType.Photo, files.ToArray(), AddingStrategy.Replace);
            }
        }
    }

    /// <summary>
    /// Carries the request kind and path given to LaunchInfoAdding; both are set only by the
    /// constructor.
    /// </summary>
    public class LaunchInfoArgs
    {
        public LaunchInfoArgs(SourceType type, string filePath)
        {
            this.SourceType = type;
            this.FilePath = filePath;
        }

        public SourceType SourceType
        {
            get;
            private set;
        }

        public string FilePath
        {
            get;
            private set;
        }
    }
}
