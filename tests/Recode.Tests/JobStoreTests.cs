/*
 * Saves and reloads job lists and profiles through RecodeJobManager, with the user settings folder
 * redirected to a fresh temp folder for each test. Each check builds a new manager that shares
 * nothing with the first except the files written, so only what was saved can come back.
 * UserSettingsTestBase swaps the AppData variable in its constructor and restores it in Dispose.
 * xUnit builds and disposes a new instance for every test, and the shared collection keeps these
 * tests from running together, since the variable is process-wide. The slider mapping for gain and
 * the devices offered per kind of medium are checked here too.
 */
using System;
using System.IO;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using Xunit;
using EncodingResolution = Ellemex.Recode.CommonContracts.Encoding.Resolution;

namespace Ellemex.Recode.Tests
{
    /// <summary>
    /// Points the user settings folder (Utils.UserSettingsPath honours %AppData%) at a fresh temp folder for
    /// one test. Tests that touch it share the collection below, so they never run at the same time.
    /// </summary>
    public abstract class UserSettingsTestBase : IDisposable
    {
        /// <summary>
        /// Captured before the constructor overwrites the variable. It may be null, and restoring
        /// null removes the variable again.
        /// </summary>
        private readonly string _previousAppData = Environment.GetEnvironmentVariable("AppData");
        /// <summary>
        /// A GUID-named folder that is only created if a test writes into it.
        /// </summary>
        protected readonly string AppData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected UserSettingsTestBase()
        {
            Environment.SetEnvironmentVariable("AppData", AppData);
        }

        /// <summary>The file the job manager keeps the named store in.</summary>
        protected string StoreFile(string fileName)
        {
            // The store files sit in the same folder as the file UserSettingsPath names.
            return Path.Combine(Path.GetDirectoryName(Utilities.Utils.UserSettingsPath), fileName);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AppData", _previousAppData);
            // Deleted recursively, and only if something created it during the test.
            if (Directory.Exists(AppData))
            {
                Directory.Delete(AppData, true);
            }
        }
    }

    /// <summary>
    /// Must match the name in the Collection attributes exactly; xUnit runs the tests of one
    /// collection one after another.
    /// </summary>
    [CollectionDefinition("User settings")]
    public class UserSettingsCollection
    {
    }

    // RecodeJobStack cannot be made under Mono (its constructor names profiles through StringLoader, which
    // needs PresentationFramework), so the job list is saved and loaded here the way RecodeJobStack.Save and
    // Load call RecodeJobManager; the profile screens' calls on RecodeJobManager are made as they make them.
    [Collection("User settings")]
    public class JobStoreTests : UserSettingsTestBase
    {
        /// <summary>
        /// Builds a stored job with an upper-case GUID, paths built from the title and the Stopped
        /// state. CopyFrom fills the job's own BaseProfile instead of sharing the catalogue object.
        /// </summary>
        private static RecodeJob NewJob(string title, RecodeJobType type, RecodeDevice device, RecodeBaseProfile profile)
        {
            var job = new RecodeJob
            {
                GUID = Guid.NewGuid().ToString().ToUpper(),
                Title = title,
                JobType = (int)type,
                Device = device,
                MediaSourcePath = @"C:\Media\" + title + ".avi",
                TargetPath = @"C:\Out\" + title + ".mp4",
                MediaType = MediaSourceType.VideoFile,
                JobState = RecodeJobState.Stopped,
            };
            job.BaseProfile.CopyFrom(profile);
            return job;
        }

        [Fact]
        public void JobListSavedAtCloseComesBackAtNextStart()
        {
            // RecodeJobStack.ShutDownIndex keeps the after-the-jobs choice in the manager; it is saved with the jobs.
            var manager = new RecodeJobManager { ShutDown = (int)RecodeShutDown.Hibernate };
            var tablet = manager.GetDeviceByName("Tablet");
            var dvd = manager.GetDeviceByName("DVD");
            var host = NewJob("Holiday", RecodeJobType.VideoFileTranscodingJob, tablet, tablet.BaseProfiles[0]);
            host.DeleteSource = true;
            host.ProducedFiles = new[] { @"C:\Out\Holiday.mp4" };
            var merged = NewJob("Holiday 2", RecodeJobType.VideoFileTranscodingJob, tablet, tablet.BaseProfiles[0]);
            var rip = NewJob("Wedding", RecodeJobType.DiscRippingJob, dvd, dvd.BaseProfiles[0]);
            rip.MediaType = MediaSourceType.DVD;
            rip.DiscName = "WEDDING";
            rip.Copies = 2;
            rip.RecoderID = "E:";
            rip.RecorderSpeed = 8;
            // This device is not in the catalogue; the reload must keep its name anyway.
            var song = NewJob("Song", RecodeJobType.AudioFileTranscodingJob, new RecodeDevice { GUID = "GONE", Name = "Old player" }, tablet.BaseProfiles[1]);
            song.JobState = RecodeJobState.Suspended;

            // RecodeJobStack.Save: a single job with the job merged into it, and a group of two jobs.
            manager.SaveJobs(new RecodeSingleJobContainer[]
            {
                new RecodeSingleJobContainer(host, new[] { merged }) { GlobalVideoQuality = 0.75 },
                new RecodeJobGroupContainer(new[] { rip, song }),
            });

            // A fresh manager that knows only what the files hold.
            var next = new RecodeJobManager();
            var loaded = next.LoadJobs().ToList();

            Assert.Equal(2, loaded.Count);
            Assert.Equal(RecodeShutDown.Hibernate, (RecodeShutDown)next.ShutDown);
            // A single container must come back as a single container, not as a group.
            Assert.IsNotType<RecodeJobGroupContainer>(loaded[0]);
            var job = loaded[0].Job;
            Assert.Equal(new object[] { host.GUID, "Holiday", (int)RecodeJobType.VideoFileTranscodingJob, host.MediaSourcePath, host.TargetPath, MediaSourceType.VideoFile, RecodeJobState.Stopped, true },
                new object[] { job.GUID, job.Title, job.JobType, job.MediaSourcePath, job.TargetPath, job.MediaType, job.JobState, job.DeleteSource });
            Assert.Equal(host.ProducedFiles, job.ProducedFiles);
            // Reloading resolves the device to the new manager's own catalogue object, not to a
            // copy of it.
            Assert.Same(next.GetDeviceByName("Tablet"), job.Device);
            Assert.Equal(tablet.BaseProfiles[0].GUID, job.BaseProfile.GUID);
            Assert.Equal(tablet.BaseProfiles[0].ResolutionID.ID, job.BaseProfile.ResolutionID.ID);
            Assert.Equal(merged.GUID, Assert.Single(loaded[0].EmbeddedJobs).GUID);
            Assert.Equal(0.75, loaded[0].GlobalVideoQuality);

            var group = Assert.IsType<RecodeJobGroupContainer>(loaded[1]);
            // A group carries no job of its own; its jobs come back in the order they were saved.
            Assert.Null(group.Job);
            Assert.Equal(new[] { rip.GUID, song.GUID }, group.EmbeddedJobs.Select(j => j.GUID));
            var loadedRip = group.EmbeddedJobs[0];
            Assert.Equal(new object[] { "WEDDING", 2, "E:", 8, MediaSourceType.DVD },
                new object[] { loadedRip.DiscName, loadedRip.Copies, loadedRip.RecoderID, loadedRip.RecorderSpeed, loadedRip.MediaType });
            // A device that left the catalogue keeps its name (the stack asks IsDeviceInUse by name).
            Assert.Equal("Old player", group.EmbeddedJobs[1].Device.Name);
            Assert.Equal(RecodeJobState.Suspended, group.EmbeddedJobs[1].JobState);
        }

        [Fact]
        public void MissingOrDamagedJobListStartsEmpty()
        {
            // With no store file, or with truncated XML, loading yields an empty list instead of
            // throwing.
            Assert.Empty(new RecodeJobManager().LoadJobs());

            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile("RecodeJobs.xml")));
            File.WriteAllText(StoreFile("RecodeJobs.xml"), "<RecodeJobs><JobContainer Group=");

            Assert.Empty(new RecodeJobManager().LoadJobs());
        }

        [Fact]
        public void CustomProfileSavedFoundByNameAndDeleted()
        {
            var manager = new RecodeJobManager();
            var phone = manager.GetDeviceByName("SmartPhone");
            var source = phone.BaseProfiles.First(p => p.ProfileName == "MPEG-4");
            // EditProfileVM edits a copy of the job's profile; Save As stores it under the name from the dialog.
            var edited = new RecodeBaseProfile();
            edited.CopyFrom(source);
            edited.ResolutionID.ID = EncodingResolution.Custom;
            edited.ResolutionX = 960;
            edited.ResolutionY = 540;
            // The name is still free before the profile is created.
            Assert.True(manager.IsUniqueProfileName("Small phone"));

            // Creates a new profile for the phone under the given name, with the edited
            // resolution. The user's choice is then stored by SaveProfiles together with the
            // profile.
            var created = manager.GetNewProfile("Small phone", edited, phone);
            phone.UserSelectedProfileGUID = created.GUID;
            manager.SaveProfiles();

            var next = new RecodeJobManager();
            // Name checks ignore case, so SMALL PHONE collides with Small phone.
            Assert.False(next.IsUniqueProfileName("SMALL PHONE"));
            var found = next.GetDeviceByName("SmartPhone").BaseProfiles.Single(p => p.ProfileName == "Small phone");
            Assert.Equal(created.GUID, found.GUID);
            Assert.True(found.IsUserDefined);
            // The new profile points back to the catalogue profile it came from and shares its
            // master profile.
            Assert.Equal(source.GUID, found.ParentGUID);
            Assert.Equal(new[] { 960, 540 }, new[] { found.ResolutionX, found.ResolutionY });
            Assert.Same(RecodeJobManager.GetMasterProfile(source), RecodeJobManager.GetMasterProfile(found));
            Assert.Equal(created.GUID, next.GetDeviceByName("SmartPhone").PreselectedProfileGUID);

            // Options > delete custom profile.
            Assert.True(next.DeleteProfile(found));

            // After the delete, the name is free again, the GUID is unknown, and the device's
            // preselection falls back to the parent profile.
            var after = new RecodeJobManager();
            Assert.True(after.IsUniqueProfileName("Small phone"));
            Assert.Null(after.GetProfileByGUID(created.GUID));
            Assert.Equal(source.GUID, after.GetDeviceByName("SmartPhone").PreselectedProfileGUID);
        }

        [Fact]
        public void GainStoredInAProfileComesBackFromItsSliderPosition()
        {
            // AudioProfileEditVM shows the stored factor (thousandths) as a slider position and stores the position back.
            for (int factor = 0; factor <= 5000; factor++)
            {
                // Every stored factor from 0 to 5000 survives the trip to a slider position and
                // back; position 0.5 maps to 1000.
                Assert.Equal(factor, AmpFactorHelper.FromSliderRange(AmpFactorHelper.ToSliderRange(factor)));
            }
            Assert.Equal(1000, AmpFactorHelper.FromSliderRange(0.5));
        }

        [Fact]
        public void CatalogueProfilesStayAndSavingUnderAUsedNameReplacesTheUserProfile()
        {
            var manager = new RecodeJobManager();
            var tablet = manager.GetDeviceByName("Tablet");
            var catalogueProfile = tablet.BaseProfiles[0];
            // Catalogue names count as taken, and deleting a catalogue profile is refused.
            Assert.False(manager.IsUniqueProfileName(catalogueProfile.ProfileName));
            Assert.False(manager.DeleteProfile(catalogueProfile));

            var first = manager.GetNewProfile("Mine", catalogueProfile, tablet);
            var edited = new RecodeBaseProfile();
            edited.CopyFrom(first);
            edited.ResolutionX = 720;
            // Saving under an existing user profile name returns the same GUID, so after reloading
            // there is one Mine, with the new 720 width.
            var second = manager.GetNewProfile("Mine", edited, tablet);
            manager.SaveProfiles();

            var next = new RecodeJobManager();
            var mine = Assert.Single(next.AllBaseProfiles, p => p.ProfileName == "Mine");
            Assert.Equal(first.GUID, second.GUID);
            Assert.Equal(720, mine.ResolutionX);
            Assert.Contains(next.GetDeviceByName("Tablet").BaseProfiles, p => p.GUID == catalogueProfile.GUID);
        }

        [Fact]
        public void DevicesOfferedForEachKindOfMedium()
        {
            var manager = new RecodeJobManager();
            // Device names in the order SelectableDevices gives them, for one kind of medium.
            Func<MediaSourceType, string[]> offered = type => manager.SelectableDevices(type).Select(d => d.Name).ToArray();

            Assert.Equal(new[] { "Audio for PC", "Tablet", "SmartPhone", "Game console", "Audio player" }, offered(MediaSourceType.Audio));
            Assert.Equal(new[] { "Video for PC", "Tablet", "SmartPhone", "Game console", "Audio player" }, offered(MediaSourceType.VideoFile));
            // Disc sources are offered DVD but not the PC audio target.
            Assert.Contains("DVD", offered(MediaSourceType.Disc));
            Assert.DoesNotContain("Audio for PC", offered(MediaSourceType.Disc));
            // With false as the second argument, Photo is offered every device in the catalogue.
            Assert.Equal(manager.AllDevices.Count, manager.SelectableDevices(MediaSourceType.Photo, false).Count);
        }
    }
}
