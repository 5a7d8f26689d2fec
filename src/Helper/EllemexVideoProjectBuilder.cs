/*
 * Turns finished conversion jobs into a project for the external disc authoring application and
 * starts that application with it. Launch asks the licensing layer whether the application is
 * available and where it is installed. CreateProjectAndLaunch then writes one timeline XML file
 * per job to the temp folder and wraps their paths in a disc project XML. It starts the
 * application with the project path as its only argument. The EditAndExport target skips the disc
 * project and hands an exported movie project to the application instead.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using Ellemex.License;
using System.IO;
using System.Diagnostics;
using Ellemex.Recode.Helper.JobProcessing;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;

namespace Ellemex.Recode.Helper
{
    internal static class EllemexVideoProjectBuilder
    {
        /// <summary>
        /// Menu variants; CreateDiscProject writes the localized description of the chosen value
        /// into each MenuTemplate Variant attribute.
        /// </summary>
        internal enum MenuVariantType
        {
            [Description("HD16:9")]
            HD16_9,
            [Description("SD16:9")]
            SD16_9,
            [Description("SD4:3")]
            SD4_3,
        };

        private static readonly EllemexApplicationId _ellemexVideoAppID = EllemexApplicationId.EllemexAppIDEllemexVideo;

        private static XElement CreateDiscProject(string[] timelinePaths, TargetMediaType targetMedia = TargetMediaType.DVD_Video, MenuVariantType menuType = MenuVariantType.HD16_9)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            var xRoot = new XElement("MediaHubProject", 
                    new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XAttribute(xsi + "noNamespaceSchemaLocation", "MediaHubProject.xsd"), 
                    new XAttribute("Version", "1"),

                    new XElement("DiscProject", new XElement("MenuTemplates",
                    new XElement("MenuTemplate", new XAttribute("Guid", "{BAADF00D-BAAD-F00D-BAAD-BAADF00DBAAD}"), new XAttribute("Variant", menuType.GetLocalizedDescription())),
                    new XElement("MenuTemplate", new XAttribute("Guid", "{BAADF00D-BAAD-F00D-BAAD-BAADF00DBAAD}"), new XAttribute("Variant", menuType.GetLocalizedDescription())),
                    new XElement("MenuTemplate", new XAttribute("Guid", "{BAADF00D-BAAD-F00D-BAAD-BAADF00DBAAD}"), new XAttribute("Variant", menuType.GetLocalizedDescription()))),
                    new XElement("TargetMedia", new XText(targetMedia.GetLocalizedDescription())),
                    new XElement("Titles",
                        timelinePaths.Select(path => new XElement("Title", new XAttribute("Name", "Recode transfer project"), new XElement("Slideshow",
                            new XElement("Item", new XAttribute("Uri", new Uri(path).AbsoluteUri))))))));

            return xRoot;
        }

        

        /// <summary>
        /// A null job list does nothing. Nothing is launched and nothing is shown when the
        /// application object is missing or CheckAndDisplayApplication returns false. The error box
        /// appears only when the application is reported present but no install path is found.
        /// </summary>
        public static void Launch(IEnumerable<JobVMBase> jobs, TargetMediaType mediaType)
        {
            if(null == jobs)
            {
                return;
            }

            bool hasEllemexVideo = false;
            var app = App.Current.EllemexApplication;
            if(null != app)
            {
                hasEllemexVideo = app.CheckAndDisplayApplication(_ellemexVideoAppID, App.Current.MainWindowHandle);
            }
            if (hasEllemexVideo)
            {
                var ellemexVideoPath = Utils.GetEllemexApplicationPath(_ellemexVideoAppID);
                if(!string.IsNullOrEmpty(ellemexVideoPath))
                {
                    CreateProjectAndLaunch(jobs, ellemexVideoPath, mediaType);
                }
                else
                {
                    RecodeMessageBox.Show(StringLoader.Load("idsVideoNotInstall"), StringLoader.Load("idsDlgCaptionError"));
                }
            }
        }

        /// <summary>
        /// Exports all jobs as one movie project and starts the application with its path in
        /// quotes. Any failure is only traced, so the caller gets no error.
        /// </summary>
        private static void EditAndExport(IEnumerable<JobVMBase> jobs, string path)
        {
            try
            {
                MovieProject movieProject = MovieProjectHelper.Export(jobs);
                Process.Start(path, string.Format("\"{0}\"", movieProject.ProjectPath));
            }
            catch(Exception ex)
            {
                Trace.TraceInformation("LaunchAdvancedEdting failed {0}", ex.ToString());
            }
        }

        private static void CreateProjectAndLaunch(IEnumerable<JobVMBase> jobs, string path, TargetMediaType mediaType)
        {
            var job = jobs.FirstOrDefault();
            if(null != job && null != job.Job)
            {
                // All temp file names derive from the first job's GUID, so a later launch with the
                // same first job writes over the earlier files.
                var tmpPath = Path.Combine(Path.GetTempPath(), job.Job.GUID);

                int count = 0;
                var timelinepaths = new List<string>();
                foreach (var jobVM in jobs)
                {
                    var timelineBuilder = new FileTranscodingTimelineBuilder();

                    TargetReference target = null;
                    // The target media picks the timeline reference: DVD kinds get 720x576, 25.0
                    // and a 4:3 ratio, while AVCHD and Blu-ray kinds get 1920x1080, 25.0 and 16:9.
                    // Any other value leaves target null.
                    switch(mediaType)
                    {
                        case TargetMediaType.EditAndExport:
                            {
                                // EditAndExport is handled on the first iteration with the whole
                                // job list and then returns, so no timeline or disc project is
                                // written for it.
                                EditAndExport(jobs, path);
                                return;
                            }
                        case TargetMediaType.DVD_Video:
                        case TargetMediaType.DVD_Mini:
                        case TargetMediaType.DVD_Editable:
                            {
                                target = new TargetReference(new Resolution(720, 576), 25.0, 4.0 / 3.0);
                                break;
                            }

                        case TargetMediaType.AVCHD_DVD:
                        case TargetMediaType.AVCHD_HardDisc:
                        case TargetMediaType.AVCHD_MemoryStick:
                        case TargetMediaType.AVCHD_SDCard:
                        case TargetMediaType.Blu_ray:
                            {
                                target = new TargetReference(new Resolution(1920, 1080), 25.0, 16.0 / 9.0);
                                break;
                            }
                    }

                    timelineBuilder.AddMediaSource((jobVM as MediaContentJobVM), target);
                    timelineBuilder.BuildTimeline();

                    // Each job gets its own numbered file in job order, e.g. GUID.0.timeline.xml
                    // then GUID.1.timeline.xml, and each becomes one Title in the disc project.
                    var timelinePath = tmpPath + string.Format(".{0}.timeline.xml", count++);
                    File.WriteAllText(timelinePath, timelineBuilder.TimelineXmlData);
                    timelinepaths.Add(timelinePath);
                }

                var xml = new XmlDoc(CreateDiscProject(timelinepaths.ToArray(), mediaType));
                if (xml != null)
                {
                    // The project sits beside the timelines as GUID.discproject.xml. Its path is
                    // quoted so a path with spaces stays one argument.
                    var projectPath = tmpPath + ".discproject.xml";
                    xml.Save(projectPath);
                    Process.Start(path, string.Format("\"{0}\"", projectPath));
                }
            }
        }
    }
}
