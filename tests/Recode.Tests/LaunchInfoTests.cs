using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // J02/J03: what LaunchInfoManager makes of the paths handed to the program. The file lists themselves
    // (LoadD2DXml, ParseKwikFileList, LoadFromEllemexLaunch) go only to App/HomeVM and cannot run under Mono.
    public class LaunchInfoTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public LaunchInfoTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void HandedOverPathsAreClassifiedByPrefixAndName()
        {
            string d2d = Path.Combine(_dir, "Disc.LaunchInfo.XML");
            string kwikProject = Path.Combine(_dir, "Kwik2RecodeProject.launchinfo.xml");
            string other = Path.Combine(_dir, "list.xml");
            string launched = Path.Combine(_dir, "a.mp4") + "|" + Path.Combine(_dir, "b.mp4");
            var received = new ConcurrentDictionary<string, SourceType>();
            var all = new CountdownEvent(4);
            LaunchInfoManager.LaunchInfoAddEventHandler handler = (sender, e) =>
            {
                received[e.FilePath] = e.SourceType;
                all.Signal();
            };

            LaunchInfoManager.Instance.LaunchInfoAdding += handler;
            try
            {
                foreach (string path in new[] { d2d, kwikProject, other, "/NeroLaunchImportFile" + launched })
                {
                    LaunchInfoManager.Instance.FireLaunchInfoAddingEvent(path);
                }
                Assert.True(all.Wait(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                LaunchInfoManager.Instance.LaunchInfoAdding -= handler;
            }

            Assert.Equal(SourceType.FromD2D, received[d2d]);
            Assert.Equal(SourceType.FromKwik, received[kwikProject]);
            Assert.Equal(SourceType.FromKwik, received[other]);
            Assert.Equal(SourceType.FromEllemexLaunch, received[launched]);
        }

        [Fact]
        public void LaunchFileWithoutARippingTypeKeepsTheDefaultView()
        {
            string unknown = Path.Combine(_dir, "hd.launchinfo.xml");
            File.WriteAllText(unknown, "<LaunchInfo Type=\" HDDVD \" SourcePath=\"E:\\\" />");
            string broken = Path.Combine(_dir, "broken.launchinfo.xml");
            File.WriteAllText(broken, "<LaunchInfo Type=\"dvd\"");

            Assert.Equal("MainViewMode.Undefined", LaunchInfoManager.Instance.GetViewModeFromXml(unknown));
            Assert.Equal("Home", LaunchInfoManager.Instance.GetViewModeFromXml(broken, "Home"));
            Assert.Equal("Home", LaunchInfoManager.Instance.GetViewModeFromXml(Path.Combine(_dir, "none.xml"), "Home"));
        }
    }
}
