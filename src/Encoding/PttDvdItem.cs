/*
 * Wraps one item of a DVD transcoder tree and mirrors its transcoder options into bindable
 * properties. The constructor reads duration and id from the item's metadata. It also records in a
 * flag set which of three options the item supports: reducibility, disable strategy and use item.
 * Update later queries only the flagged options to refresh the quality range, sizes and enabled
 * state; without reducibility it falls back to the metadata size and a quality of 1.0. Setting
 * Enabled writes the disable strategy to the transcoder first and then calls Update, so the
 * properties follow what the transcoder reports.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;
using Nfx.Toolkit;
using NMCoFoundationLib;
using NMTTranscoderLib;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Encoding
{
    public class PttDvdItem : PttItem, ICompressableItem
    {
        /// <summary>
        /// Filled once in the constructor; Update tests these bits to decide which options it may
        /// query.
        /// </summary>
        private SupportedOptions _SupportedOptions;
        /// <summary>
        /// Quality range and current value as last read from the reducibility option in Update; all
        /// three become 1.0 when the item lacks reducibility support.
        /// </summary>
        private double _minQuality;
        private double _maxQuality;
        private double _curQuality;

        public PttDvdItem(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            : base(configurator, parent, previous)
        {
            // GetDuration yields 0 when the metadata has no readable duration.
            Duration = GetDuration(PttConfigurator);
            INMCFConstStringVariantDictionary metaInfo = PttConfigurator.GetItemMetaInformation();
            UniqueId = metaInfo.GetValue("DvdItem.MetaData.Id").ToString();
            // The metadata dictionary is a COM object and is released as soon as the id has been
            // converted to a string.
            Marshal.ReleaseComObject(metaInfo);
            INMTranscoderOptions options = PttConfigurator.GetItemOptions();
            // When GetItemOptions returns null, no flag is set and _SupportedOptions stays None.
            if (options != null)
            {
                // Each supported option adds its own bit, so any combination is possible;
                // reducibility plus disable strategy gives 0x0003.
                if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Reducibility..{E238BA44-E189-4D38-9C36-EFB0FADA198B}")) _SupportedOptions |= SupportedOptions.Reducability;
                if (OptionsHelper.IsOptionSupported(options, "NMT.Option.DisableStrategy..{7EF2E3D6-704F-4EA7-B237-3592E4E086CB}")) _SupportedOptions |= SupportedOptions.DisableStrategy;
                if (OptionsHelper.IsOptionSupported(options, "NMT.Option.UseItem..{CC15DC07-B626-4ee8-892C-9B5819C304DA}")) _SupportedOptions |= SupportedOptions.UseItem;
                Marshal.ReleaseComObject(options);
            }
        }

        protected override string GetItemDisplayName()
        {
            return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Name");
        }

        /// <summary>
        /// Static, so a duration can be read from a configurator without building an item; any
        /// exception, such as missing metadata, yields 0.
        /// </summary>
        public static long GetDuration(INMTranscoderItemConfigurator configurator)
        {
            try
            {
                return MetadataHelper.GetMetaInfoLongValue(configurator, "DvdItem.MetaData.Duration");
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override string Name { get; set; }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // The transcoder is told first: disabling applies the delete strategy and enabling
                // removes it. Update(false) then re-reads the options and raises Enabled again if
                // the reported state differs from _isEnabled.
                SetDisableStrategy(!value);

                base.Enabled = value;
                Update(false);
                ReportPropertyChanged("Enabled");
            }
        }

        public override void EnableAll(bool enable)
        {
            // Only immediate children are touched. Each child's own Enabled setter does the
            // transcoder work, and children already in the target state are skipped, which avoids
            // needless option writes and notifications.
            foreach (PttItem strm in this.ImmediateChildren().Where(o => o is PttItem))
            {
                if (strm.Enabled != enable)
                {
                    strm.Enabled = enable;
                }
            }
        }

        /// <summary>
        /// With delete true the delete strategy is applied. With false a strategy is removed only
        /// when one is set, that is, when CurrentDisableStrategy is nonzero. Failures are
        /// swallowed, and an item without the option is left unchanged.
        /// </summary>
        public void SetDisableStrategy(bool delete)
        {
            try
            {
                var options = PttConfigurator.GetItemOptions();
                if (options != null)
                {
                    var disableOpt = OptionsHelper.GetSafeOption<INMTranscoderOptionDisableStrategy>(options, "NMT.Option.DisableStrategy..{7EF2E3D6-704F-4EA7-B237-3592E4E086CB}");
                    // The options container is released right after the option is taken from it;
                    // the option object is released separately below.
                    Marshal.ReleaseComObject(options);
                    if (disableOpt != null)
                    {
                        if (delete)
                        {
                            disableOpt.ApplyDelete();
                        }
                        else if (disableOpt.CurrentDisableStrategy != 0)
                        {
                            disableOpt.RemoveDisableStrategy();
                        }
                        Marshal.ReleaseComObject(disableOpt);
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing and return
            }
        }

        /// <summary>
        /// A recursive call updates PttDvdItem children depth first, before this item. A
        /// non-recursive call instead lets GetCompressionRatio refresh the enabled video streams
        /// silently.
        /// </summary>
        public virtual void Update(bool recursive, bool silent = false)
        {
            if (recursive)
            {
                foreach (var c in this.ImmediateChildren().Where(o => o is PttDvdItem))
                {
                    ((PttDvdItem)c).Update(true, silent);
                }
            }
            try
            {
                var options = PttConfigurator.GetItemOptions();
                if (options != null)
                {
                    // Reducibility supplies the quality range, the current quality and both sizes
                    // in one read.
                    if ((_SupportedOptions & SupportedOptions.Reducability) != 0)
                    {
                        var safeOption = options.GetOption("NMT.Option.Reducibility..{E238BA44-E189-4D38-9C36-EFB0FADA198B}") as INMTranscoderOptionReducibility;
                        safeOption.GetReducibilityRange(out _minQuality, out _maxQuality, out _curQuality);
                        Size = safeOption.OriginalSize;
                        CompressedSize = safeOption.CompressedSize;
                        Marshal.ReleaseComObject(safeOption);
                    }
                    else
                    {
                        // Without reducibility the item cannot be compressed: the range collapses
                        // to 1.0 and both sizes equal the metadata size.
                        _curQuality = _minQuality = _maxQuality = 1.0;
                        Size = CompressedSize = MetadataHelper.GetMetaInfoLongValue(PttConfigurator, "DvdItem.MetaData.Size");
                    }

                    // The disable strategy takes precedence over use item; with neither option,
                    // the current _isEnabled is kept.
                    var enable = _isEnabled;
                    if ((_SupportedOptions & SupportedOptions.DisableStrategy) != 0)
                    {
                        var disableOpt = options.GetOption("NMT.Option.DisableStrategy..{7EF2E3D6-704F-4EA7-B237-3592E4E086CB}") as INMTranscoderOptionDisableStrategy;
                        // Any nonzero strategy counts as disabled.
                        enable = disableOpt.CurrentDisableStrategy == 0;
                        Marshal.ReleaseComObject(disableOpt);
                    }
                    else if ((_SupportedOptions & SupportedOptions.UseItem) != 0)
                    {
                        var useOpt = options.GetOption("NMT.Option.UseItem..{CC15DC07-B626-4ee8-892C-9B5819C304DA}") as INMTranscoderOptionUseItem;
                        enable = useOpt.GetUseItem() == NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_ON;
                        Marshal.ReleaseComObject(useOpt);
                    }
                    // Enabled is raised only on an actual change, and the silent flag does not
                    // suppress it.
                    if (enable != _isEnabled)
                    {
                        _isEnabled = enable;
                        ReportPropertyChanged("Enabled");
                    }

                    Marshal.ReleaseComObject(options);
                }
            }
            catch (Exception)
            {
            }
            // These run even when reading the options failed, using the last stored values. For
            // example, min 0.5 and max 1.0 make the item both compressable and adjustable, while
            // min = max = 1.0 makes it neither.
            IsCompressable = _minQuality < 1.0;
            CanSetQuality = _minQuality < _maxQuality;
            CompressionRatio = GetCompressionRatio(!recursive);
            // With silent set, the eight size and quality notifications are skipped, as in the
            // bulk refresh from GetCompressionRatio.
            if (!silent)
            {
                ReportPropertyChanged("Quality");
                ReportPropertyChanged("MinQuality");
                ReportPropertyChanged("MaxQuality");
                ReportPropertyChanged("CompressionRatio");
                ReportPropertyChanged("CompressedSize");
                ReportPropertyChanged("Size");
                ReportPropertyChanged("CanSetQuality");
                ReportPropertyChanged("IsCompressable");
            }
        }

        /// <summary>
        /// Ratio of compressed to original size over enabled video stream descendants only, so
        /// audio and subtitle sizes are ignored. For example, streams of 1000 and 3000 compressed
        /// to 500 and 1500 give 2000 / 4000 = 0.5. With no enabled video stream, or a total size of
        /// zero, the result is 0.0.
        /// </summary>
        private double GetCompressionRatio(bool updateDescendants)
        {
            var videoStreams = this.Descendants().Where(a => a is PttDvdVideoStream && a.Enabled).Select(a => a as PttDvdItem);
            var size = 0L;
            var compSize = 0L;
            foreach (var videoStream in videoStreams)
            {
                if (updateDescendants)
                    videoStream.Update(false, true);
                size += videoStream.Size;
                compSize += videoStream.CompressedSize;
            }
            if (size <= 0)
                return 0.0;
            return (double)compSize / (double)size;
        }

        public bool CanSetQuality { get; private set; }

        public bool IsCompressable { get; private set; }

        /// <summary>
        /// The getter returns the value cached by the last Update. The setter writes to the
        /// reducibility option only when CanSetQuality is true and swallows failures. It does not
        /// change _curQuality, so a new value shows only after the next Update.
        /// </summary>
        public double Quality
        {
            get
            {
                return _curQuality;
            }
            set
            {
                if (CanSetQuality)
                {
                    try
                    {
                        INMTranscoderOptions options = PttConfigurator.GetItemOptions();
                        if (options != null)
                        {
                            var reducOpt = OptionsHelper.GetSafeOption<INMTranscoderOptionReducibility>(options, "NMT.Option.Reducibility..{E238BA44-E189-4D38-9C36-EFB0FADA198B}");
                            Marshal.ReleaseComObject(options);
                            if (reducOpt != null)
                            {
                                reducOpt.Reducibility = value;
                                Marshal.ReleaseComObject(reducOpt);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing and return
                    }
                }
            }
        }

        public double MinQuality
        {
            get
            {
                return _minQuality;
            }
        }

        public double MaxQuality
        {
            get
            {
                return _maxQuality;
            }
        }

        /// <summary>
        /// Set in Update from the reducibility option or from metadata; PttDvdMediaSource
        /// overwrites it with the transcoder's estimate.
        /// </summary>
        public long CompressedSize { get; set; }

        public double CompressionRatio { get; private set; }

        /// <summary>
        /// Distinct powers of two, so the constructor can combine them with OR and Update can test
        /// each one alone.
        /// </summary>
        private enum SupportedOptions
        {
            None = 0x0000,
            DisableStrategy = 0x0001,
            Reducability = 0x0002,
            UseItem = 0x0004
        }
    }
}
