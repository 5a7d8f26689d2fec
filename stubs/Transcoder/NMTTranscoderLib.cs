// Stand-in for the maker's transcoding engine NMTTranscoderLib ("PTT", a COM server); not the real library.
// Options are reached by id through INMTranscoderOptions.GetOption("NMT.Option.<Name>..{guid}"); only <Name> counts.
// Typed options: Crop, Range (100 ns ticks; stop -1 = to the end), Chapters, UseItem, Reducibility, DisableStrategy,
// VideoAnalysisResult, Serialization, CallbackRegistry. Value options (INMTranscoderOptionValue.Value):
// OutputFileName (string), TargetFolder (string), EstimatedSize (long, bytes, read only), ErrorCode (NMT_ErrorCode),
// Order (int), GenericProfile (INMTranscoderProfileGeneric). An unsupported option gives null.
// Sources are set through GetTranscoderSource().GetSourceConfigurator(any id): AddSourceFile, SourcePath, VideoDvd, Timeline.
using System;
using System.Globalization;
using System.Linq;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMTTranscoderLib
{
    public enum NMT_ErrorCode
    {
        NMT_Error_Generic = 1, NMT_Error_EncoderBuildGraph, NMT_Error_EncoderRuntime, NMT_Error_InsufficientMemory,
        NMT_Error_LicenseLimitationDetected, NMT_Error_Mp3HDFormatLimitation, NMT_Error_NotEnoughSpace, NMT_Error_NotValidCDDevice,
        NMT_Error_NotValidDevice, NMT_Error_NotValidProfileXML, NMT_Error_NotValidSourceFile, NMT_Error_NotValidTarget,
        NMT_Error_SourceInvalidReader, NMT_Error_SourceTextTrackNoCharsetSpecified, NMT_Error_TranscoderHasFailedInChildProcess,
        NMT_Error_TranscoderRuntime, NMT_Error_TranscoderTargetPathAlreadyExists, NMT_Error_UserAbort
    }

    public enum NMT_PROGRESS_JOBSTATE
    {
        NMT_PROGRESS_JOBSTATE_IDLE, NMT_PROGRESS_JOBSTATE_PROCESSING, NMT_PROGRESS_JOBSTATE_PAUSED, NMT_PROGRESS_JOBSTATE_FINISHED,
        NMT_PROGRESS_JOBSTATE_FAILED, NMT_PROGRESS_JOBSTATE_CANCELED,
        NMT_PROGS_Running = NMT_PROGRESS_JOBSTATE_PROCESSING, NMT_PROGS_Completed = NMT_PROGRESS_JOBSTATE_FINISHED,
        NMT_PROGS_Failure = NMT_PROGRESS_JOBSTATE_FAILED, NMT_PROGS_UserAbort = NMT_PROGRESS_JOBSTATE_CANCELED
    }

    public enum NMT_OPTION_USEITEM_STATE { NMT_OPTION_USEITEM_STATE_DISABLED, NMT_OPTION_USEITEM_STATE_ENABLED, NMT_OPTION_USEITEM_STATE_ON }

    public enum NMT_TranscoderAction { NMT_TA_Abort, NMT_TA_ChangePath }

    public enum NMT_SerializationType { NMT_SerializationType_DVDAnalysis }

    public interface INMTranscoderManager
    {
        INMTranscoder CreateTranscoder(string transcoderId);
    }

    public interface INMTranscoder
    {
        INMTranscoderItemConfigurator GetRootItemConfigurator();
        INMTranscoderOptions GetTranscoderOptions();
        INMTranscoderProgress GetTranscoderProgress();
        INMTranscoderSource GetTranscoderSource();
        void StartTranscoder();
        void CancelTranscoder();
        bool CanPauseTranscoder();
        void PauseTranscoder();
        void ResumeTranscoder();
    }

    public interface INMTranscoderSource
    {
        object GetSourceConfigurator(string configuratorId);
    }

    public interface INMTranscoderConfiguratorSourceVideoDvd
    {
        NMTVideoDvd VideoDvd { get; set; }
    }

    /// <summary>Source of a file or folder transcoder: files are added, a DVD/BD folder is given as SourcePath.</summary>
    public interface INMTranscoderConfiguratorSourceFile
    {
        void AddSourceFile(string path);
        string SourcePath { get; set; }
    }

    /// <summary>Source of the timeline transcoder: an NEE.NeTimeline.</summary>
    public interface INMTranscoderConfiguratorSourceTimeline
    {
        object Timeline { get; set; }
    }

    public interface INMTranscoderItemConfigurator
    {
        int GetChildItemCount();
        string GetChildItemId(int index);
        INMTranscoderItemConfigurator GetChildItemConfigurator(string itemId);
        INMCFConstStringVariantDictionary GetItemMetaInformation();
        INMTranscoderOptions GetItemOptions();
    }

    public interface INMTranscoderProgress
    {
        double GetProgress();
        NMT_PROGRESS_JOBSTATE GetJobState();
        INMTranscoderOptions GetProgressOptions();
        int GetChildProgressCount();
        INMTranscoderProgress GetChildProgress(int index);
    }

    public interface INMTranscoderOptions
    {
        object GetOption(string optionId);
        void SetAudioOnly(bool audioOnly);
    }

    public interface INMTranscoderOptionValue
    {
        object Value { get; set; }
    }

    public interface INMTranscoderOptionCrop
    {
        int CropLeft { get; set; }
        int CropTop { get; set; }
        int CropRight { get; set; }
        int CropBottom { get; set; }
    }

    public interface INMTranscoderOptionRange
    {
        long StartTime { get; set; }
        long StopTime { get; set; }
    }

    public interface INMTranscoderOptionChapters
    {
        int ChapterCount { get; }
        void GetChapterByIndex(int index, out string name, out string language, out long start, out long end);
        void AddChapter(string name, string language, long start, long end);
        void RemoveAllChapters();
    }

    public interface INMTranscoderOptionUseItem
    {
        NMT_OPTION_USEITEM_STATE GetUseItem();
        void SetUseItem(NMT_OPTION_USEITEM_STATE state);
    }

    public interface INMTranscoderOptionReducibility
    {
        void GetReducibilityRange(out double min, out double max, out double current);
        double Reducibility { get; set; }
        long OriginalSize { get; }
        long CompressedSize { get; }
    }

    public interface INMTranscoderOptionDisableStrategy
    {
        int CurrentDisableStrategy { get; }
        void ApplyDelete();
        void RemoveDisableStrategy();
    }

    public interface INMTranscoderOptionVideoAnalysisResult
    {
        bool IsInterlaced { get; }
        bool IsTelecined { get; }
        bool IsTopFieldFirst { get; }
        int CropLeft { get; }
        int CropTop { get; }
        int CropRight { get; }
        int CropBottom { get; }
    }

    public interface INMTranscoderOptionSerialization
    {
        void Serialize(IStream stream, NMT_SerializationType type);
        void Deserialize(IStream stream, NMT_SerializationType type);
    }

    /// <summary>Registers an INMTCallbackTargetFileError or INMTCallbackVideoDvdItemChange; gives the cookie for Unregister.</summary>
    public interface INMTranscoderOptionCallbackRegistry
    {
        int Register(object callback);
        void Unregister(int cookie);
    }

    public interface INMTCallbackTargetFileError
    {
        void OnTargetFileError(NMT_ErrorCode eErrorCode, string bstrSourceFile, string bstrCurrTargetFile, out NMT_TranscoderAction peAction, out string pbstrNewTargetFile);
    }

    public interface INMTCallbackVideoDvdItemChange
    {
        void OnVideoDvdItemChange(string bstrItemId);
    }

    public interface NMTVideoDvd
    {
        string VideoDvdPath { get; }
    }

    public interface INMTVideoBD
    {
        void GetTitleInfo(int title, int angle, out int duration, out string filePath);
    }

    public interface NMHardwareAccelerationEnumerator
    {
        int Count { get; }
        string get_TypeByIndex(int index);
        bool get_IsSupported(string type);
        bool get_IsInterlaced(string type);
    }

    public interface INMLanguageEnumerator
    {
        int Count { get; }
        void GetLanguageByIndex(int index, out string twoLetterIso, out string threeLetterIso, out string threeLetterIsoEnglish, out string threeLetterWindows, out string threeLetterWindowsRegion);
    }

    public class NMTranscoderManagerClass : ComStandIn, INMTranscoderManager
    {
        static NMTranscoderManagerClass() { Register(); }

        public INMTranscoder CreateTranscoder(string transcoderId) { return new Transcoder(new TranscoderCore(transcoderId)); }
    }

    /// <summary>The engine run in another process; here it runs in this one.</summary>
    public class NMTranscoderManagerOutProcClass : ComStandIn, INMTranscoderManager
    {
        static NMTranscoderManagerOutProcClass() { Register(); }

        public INMTranscoder CreateTranscoder(string transcoderId) { return new Transcoder(new TranscoderCore(transcoderId)); }
    }

    public class NMTVideoDvdClass : ComStandIn, NMTVideoDvd
    {
        static NMTVideoDvdClass() { Register(); }

        public string VideoDvdPath { get; private set; }

        /// <summary>Opens a DVD-Video folder: the VIDEO_TS folder itself or a folder/drive holding it.</summary>
        public void OpenVideoDvd(string path)
        {
            string videoTs = Analysis.FindVideoTs(path);
            if (videoTs == null)
                throw new System.Runtime.InteropServices.COMException("No DVD-Video found at " + path, unchecked((int)0x80070003));
            VideoDvdPath = videoTs;
        }
    }

    /// <summary>The stand-in has no hardware encoders.</summary>
    public class NMHardwareAccelerationEnumeratorClass : ComStandIn, NMHardwareAccelerationEnumerator
    {
        static NMHardwareAccelerationEnumeratorClass() { Register(); }

        public int Count { get { return 0; } }
        public string get_TypeByIndex(int index) { throw new ArgumentOutOfRangeException("index"); }
        public bool get_IsSupported(string type) { return false; }
        public bool get_IsInterlaced(string type) { return false; }
    }

    /// <summary>The languages of the system's neutral cultures.</summary>
    public class NMLanguageEnumeratorClass : ComStandIn, INMLanguageEnumerator
    {
        static NMLanguageEnumeratorClass() { Register(); }

        private readonly CultureInfo[] _cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .Where(c => !string.IsNullOrEmpty(c.Name) && c.TwoLetterISOLanguageName.Length == 2).GroupBy(c => c.TwoLetterISOLanguageName).Select(g => g.First()).ToArray();

        public int Count { get { return _cultures.Length; } }

        public void GetLanguageByIndex(int index, out string twoLetterIso, out string threeLetterIso, out string threeLetterIsoEnglish, out string threeLetterWindows, out string threeLetterWindowsRegion)
        {
            var c = _cultures[index];
            twoLetterIso = c.TwoLetterISOLanguageName;
            threeLetterIso = threeLetterIsoEnglish = c.ThreeLetterISOLanguageName;
            threeLetterWindows = c.ThreeLetterWindowsLanguageName;
            threeLetterWindowsRegion = string.Empty;
        }
    }
}
