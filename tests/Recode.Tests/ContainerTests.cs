using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The catalogue's video profiles on the way to the encoder and the output files.
    public class ContainerTests : TempFolderTestBase
    {
        private static RecodeBaseProfile VideoForPc(string profileName)
        {
            return new RecodeJobManager().GetDeviceByName("Video for PC").BaseProfiles.Single(p => p.ProfileName == profileName);
        }

        // Set up as TranscodeFileJobListVM.CreateEditProfileDialog sets up the encoder the advanced settings show.
        [Fact]
        public void Mpeg4ProfileGetsTheMp4EncoderProfileWithItsToolsAndAnMp4File()
        {
            var profile = VideoForPc("MPEG-4");
            var encoder = EncoderFactory.CreateEncoder(profile, 1);

            EncoderFactory.SetEncoderProperties(encoder, profile, null, false);

            var encoding = Assert.IsType<PttMp4VideoEncodingProperty>(encoder.Video.Encoding);
            Assert.Equal(NDGuids.CLSID_EllemexDigital_Profile_AVC_New_Standard, encoding.NDProfileGUID);
            Assert.Equal(new[] { 1, 2 }, new[] { encoder.Video.Cabac.Value, encoder.Video.MaxConsBFrames.Value });
            // PttTranscodingBase.GetTargetPath gives the output file this extension.
            Assert.Equal("mp4", DeviceHelper.Ext(profile.ContainerID.ID));
            Assert.Equal(new[] { "avi", "mkv", "3gp", "m2ts" },
                new[] { ContainerFormats.Avi, ContainerFormats.MKV, ContainerFormats._3GP, ContainerFormats.M2TS }.Select(DeviceHelper.Ext));
        }

        // EncoderFactory sets the frame rate and an automatic sample rate from the source this way: a frame rate on the
        // unrestricted property, and a sample rate below the encoder's list (8 kHz audio), the nearest listed one.
        [Fact]
        public void SourceFrameRateAndSampleRateReachTheMpeg4Encoder()
        {
            var encoder = EncoderFactory.CreateEncoder(VideoForPc("MPEG-4"), 1);

            NumericPropertiesHelper.SetBestMatchingSupportedValue(encoder.Video.Framerate, 25.0);
            NumericPropertiesHelper.SetBestMatchingSupportedValue(encoder.Audio(0).SampleRate, 8000);

            Assert.Equal(25.0, encoder.Video.Framerate.Value);
            Assert.Equal(44100, encoder.Audio(0).SampleRate.Value);
        }

        // TranscodeFileJobVM.GenerateTasksList queues FileSplittingTask when IsSplittingEnabled; the list itself can't be
        // made under Mono (the transcoding task names itself through StringLoader), nor the job view model's constructor
        // run (it needs the job stack), so the job view model is made without it.
        [Fact]
        public void AvchdJobWithASplitSizeIsSplitIntoPartsOfThatSize()
        {
            string produced = Path.Combine(Folder, "Holiday.m2ts");
            var bytes = new byte[2500 * 1024];
            new Random(18).NextBytes(bytes);
            File.WriteAllBytes(produced, bytes);
            var job = new RecodeJob { TargetPath = produced, ProducedFiles = new[] { produced } };
            job.BaseProfile.CopyFrom(VideoForPc("AVCHD"));
            // The size typed into the split box (JobListVMBase.OutputSplitSizeText), in MB.
            job.BaseProfile.OutputSplitSizeID.LoadFromString("1");
            var jobVM = (TranscodeVideoJobVM)FormatterServices.GetUninitializedObject(typeof(TranscodeVideoJobVM));
            typeof(JobVMBase).GetProperty("Job").SetValue(jobVM, job);

            // MediaContentJobVM.UpdateEncoder: the transcoding that produces the file needs an encoder for the profile.
            Assert.NotNull(EncoderFactory.CreateEncoder(job.BaseProfile, 1));
            Assert.True((bool)typeof(MediaContentJobVM).GetProperty("IsSplittingEnabled", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(jobVM));
            var task = new FileSplittingTask(0.05, jobVM);
            task.Start();

            Assert.Equal(TaskState.Done, task.TaskState);
            Assert.Equal(new[] { "Holiday_1.m2ts", "Holiday_2.m2ts", "Holiday_3.m2ts" }, job.ProducedFiles.Select(Path.GetFileName));
            Assert.False(File.Exists(produced));
            Assert.True(new FileInfo(job.ProducedFiles[0]).Length <= 1024 * 1024);
            Assert.Equal(bytes, job.ProducedFiles.SelectMany(File.ReadAllBytes));
        }
    }
}
