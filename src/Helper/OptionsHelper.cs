// Reads and writes the transcoder options of a transcoder, an item or a progress object: each option is
// fetched by its id from INMTranscoderOptions and released again; a missing option reads as its default.
using System;
using System.Runtime.InteropServices;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Every accessor goes through GetSafeOption. It looks up an option object by its id, casts it
    /// to the interface needed and turns any failure into null. Each option object is used once and
    /// then given to Release, which lets go of its COM reference. When the option is missing,
    /// getters return 0, null or leave their ref arguments as they were, and setters do nothing.
    /// The callback registry pair hands out a cookie, with -1 meaning nothing was registered.
    /// </summary>
    public static class OptionsHelper
    {
        /// <summary>
        /// The ids are passed to GetOption exactly as written; the first four carry an appended
        /// identifier and the rest are bare names.
        /// </summary>
        private const string CropOptionId = "NMT.Option.Crop..{7CC64DC8-AA47-4825-9231-72CAD6B82E2A}";
        private const string RangeOptionId = "NMT.Option.Range..{90A21290-3F23-4786-A246-3D4C8E64AB30}";
        private const string GenericProfileOptionId = "NMT.Option.GenericProfile..{0C4FC8A3-7271-4791-99D7-197377058D9D}";
        private const string CallbackRegistryOptionId = "NMT.Option.CallbackRegistry..{14D14527-AE75-4DC2-ABC0-08B0FAC0DED7}";
        private const string VideoAnalysisResultOptionId = "NMT.Option.VideoAnalysisResult";
        private const string OrderOptionId = "NMT.Option.Order";
        private const string EstimatedSizeOptionId = "NMT.Option.EstimatedSize";
        private const string ErrorCodeOptionId = "NMT.Option.ErrorCode";
        private const string OutputFileNameOptionId = "NMT.Option.OutputFileName";
        private const string TargetFolderOptionId = "NMT.Option.TargetFolder";

        /// <summary>
        /// The option of the given id as T, or null when the options are null, the option is not
        /// supported or is of another kind.
        /// </summary>
        public static T GetSafeOption<T>(this INMTranscoderOptions options, string optionId) where T : class
        {
            if (options == null)
            {
                return null;
            }

            try
            {
                // An id the options do not support may throw here; the catch turns that into null.
                object option = options.GetOption(optionId);
                T result = option as T;
                if (result == null)
                {
                    // An object of the wrong kind is released here, since the caller never sees
                    // it. A returned one belongs to the caller, who must release it.
                    Release(option);
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsOptionSupported(INMTranscoderOptions options, string optionId)
        {
            // With T as object, any option found counts as supported, and it is released right
            // away.
            object option = options.GetSafeOption<object>(optionId);
            Release(option);
            return option != null;
        }

        public static void GetCrop(INMTranscoderOptions options, ref CropRect rect)
        {
            // When there is no crop option, rect keeps the caller's value, so the caller's default
            // survives.
            var crop = options.GetSafeOption<INMTranscoderOptionCrop>(CropOptionId);
            if (crop != null)
            {
                rect = new CropRect(crop.CropLeft, crop.CropTop, crop.CropRight, crop.CropBottom);
                Release(crop);
            }
        }

        public static void SetCrop(INMTranscoderOptions options, CropRect rect)
        {
            var crop = options.GetSafeOption<INMTranscoderOptionCrop>(CropOptionId);
            if (crop != null)
            {
                // A null rect writes the values of a default CropRect.
                rect = rect ?? new CropRect();
                crop.CropLeft = rect.Left;
                crop.CropTop = rect.Top;
                crop.CropRight = rect.Right;
                crop.CropBottom = rect.Bottom;
                Release(crop);
            }
        }

        /// <summary>
        /// Start and end of the used range in 100 ns ticks.
        /// </summary>
        public static void GetRange(INMTranscoderOptions options, ref long start, ref long end)
        {
            // Both ticks stay as the caller passed them when the range option is missing.
            var range = options.GetSafeOption<INMTranscoderOptionRange>(RangeOptionId);
            if (range != null)
            {
                start = range.StartTime;
                end = range.StopTime;
                Release(range);
            }
        }

        public static void SetRange(INMTranscoderOptions options, long start, long end)
        {
            var range = options.GetSafeOption<INMTranscoderOptionRange>(RangeOptionId);
            if (range != null)
            {
                range.StartTime = start;
                range.StopTime = end;
                Release(range);
            }
        }

        public static int GetOrder(INMTranscoderOptions options)
        {
            // Convert accepts whatever boxed number the option holds; a missing option reads as 0.
            return Convert.ToInt32(GetValue(options, OrderOptionId) ?? 0);
        }

        public static void SetOrder(INMTranscoderOptions options, int order)
        {
            SetValue(options, OrderOptionId, order);
        }

        /// <summary>
        /// The size in bytes the transcoder expects for the output of the item.
        /// </summary>
        public static long GetEstimatedSize(INMTranscoderOptions options)
        {
            return Convert.ToInt64(GetValue(options, EstimatedSizeOptionId) ?? 0L);
        }

        public static INMTranscoderOptionVideoAnalysisResult GetVideoAnalysisResult(INMTranscoderOptions options)
        {
            return options.GetSafeOption<INMTranscoderOptionVideoAnalysisResult>(VideoAnalysisResultOptionId);
        }

        public static NMT_ErrorCode GetErrorCode(INMTranscoderOptions options)
        {
            object value = GetValue(options, ErrorCodeOptionId);
            // A missing error option reads as code 0.
            return value == null ? 0 : (NMT_ErrorCode)Convert.ToInt32(value);
        }

        /// <summary>
        /// Sets where the item is written: the output file, or the folder the output goes to.
        /// </summary>
        public static void SetOutputFileName(INMTranscoderOptions options, string path, bool isFolder)
        {
            // The flag picks which of the two options takes the path.
            SetValue(options, isFolder ? TargetFolderOptionId : OutputFileNameOptionId, path);
        }

        public static void SetAudioOnly(INMTranscoderOptions options, bool audioOnly)
        {
            if (options != null)
            {
                // Audio-only is set by a method on the options, not through an option id.
                options.SetAudioOnly(audioOnly);
            }
        }

        public static void SetGenericProfile(INMTranscoderOptions options, INMTranscoderProfileGeneric profile)
        {
            SetValue(options, GenericProfileOptionId, profile);
        }

        /// <summary>
        /// Registers a callback object (e.g. INMTCallbackTargetFileError) with the transcoder.
        /// Returns the cookie for UnregisterFromCallbackRegistry, or -1 if there is no registry.
        /// </summary>
        public static int RegisterForCallbackRegistry(INMTranscoderOptions options, object callback)
        {
            var registry = options.GetSafeOption<INMTranscoderOptionCallbackRegistry>(CallbackRegistryOptionId);
            if (registry == null || callback == null)
            {
                // Release ignores null, so this also covers a missing registry.
                Release(registry);
                return -1;
            }

            try
            {
                return registry.Register(callback);
            }
            finally
            {
                Release(registry);
            }
        }

        public static void UnregisterFromCallbackRegistry(INMTranscoderOptions options, int cookie)
        {
            // -1 is the cookie of a failed registration, so there is nothing to undo.
            if (cookie == -1)
            {
                return;
            }

            var registry = options.GetSafeOption<INMTranscoderOptionCallbackRegistry>(CallbackRegistryOptionId);
            if (registry != null)
            {
                registry.Unregister(cookie);
                Release(registry);
            }
        }

        private static object GetValue(INMTranscoderOptions options, string optionId)
        {
            var option = options.GetSafeOption<INMTranscoderOptionValue>(optionId);
            if (option == null)
            {
                return null;
            }

            try
            {
                // The value is read before the finally block releases the option.
                return option.Value;
            }
            finally
            {
                Release(option);
            }
        }

        private static void SetValue(INMTranscoderOptions options, string optionId, object value)
        {
            var option = options.GetSafeOption<INMTranscoderOptionValue>(optionId);
            if (option != null)
            {
                // Setting a missing option does nothing and gives no sign of it.
                option.Value = value;
                Release(option);
            }
        }

        private static void Release(object comObject)
        {
            // Managed objects and null are ignored, so Release may be called on any value
            // GetSafeOption returned.
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
