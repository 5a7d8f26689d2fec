/*
 * Wraps the transcoder COM library. It detects supported hardware acceleration, optionally in a
 * separate process, and sets a transcoder's source file, source path and target folder through
 * string-named configurators. It also creates profiles from a type name or XML and walks item
 * configurator trees. Enumerating acceleration records, as shared static state, the interlaced
 * flag reported for the AtiStream entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ellemex.Recode.CommonContracts.Encoding;
using NMTTranscoderLib;
using System.Diagnostics;

using Ellemex.Recode.Encoding.PTT.Helpers;

namespace Ellemex.Recode.Helper
{
	public static class TranscodeHelper
	{
		/// <summary>
		/// Written only by CreateAccelerationEnumerator, and only when the AtiStream entry is
		/// supported; otherwise it keeps its previous value.
		/// </summary>
		public static bool IsInterlacedForATI { get; set; }

        /// <summary>
        /// Runs the enumeration through the out-of-process invoker. On failure it logs a warning
        /// and returns null, whereas the in-process method returns a list that may be empty.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static IEnumerable<HardwareAccelerationMode> CreateAccelerationEnumeratorOOP()
        {
            try
            {
                return Ellemex.Framework.Oops.OutOfProcess.Default.Invoke(CreateAccelerationEnumerator);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
            return null;
        }

		public static void AddSourceFile(INMTranscoder transcoder, string path)
		{
			// The file source configurator must implement INMTranscoderConfiguratorSourceFile;
			// otherwise the as cast gives null and the next call throws NullReferenceException.
			var source = transcoder.GetTranscoderSource().GetSourceConfigurator("NMT.Configurator.Source.File") as INMTranscoderConfiguratorSourceFile;
			source.AddSourceFile(path);
		}

		public static void SetSourcePath(INMTranscoder transcoder, string path)
		{
			var source = transcoder.GetTranscoderSource().GetSourceConfigurator("NMT.Configurator.Source.File") as INMTranscoderConfiguratorSourceFile;
			source.SourcePath = path;
		}

		public static void SetTargetFolder(INMTranscoder transcoder, string folder)
		{
			// Same rule: the target folder option must implement INMTranscoderOptionValue.
			var option = transcoder.GetTranscoderOptions().GetOption("NMT.Option.TargetFolder") as INMTranscoderOptionValue;
			option.Value = folder;
		}

		/// <summary>
		/// Each supported type is mapped to a mode by its exact name, and unknown names are
		/// ignored. If the COM enumerator throws, the modes found so far are still returned. For
		/// example, a machine that reports only the AtiStream entry as supported yields a
		/// one-element list.
		/// </summary>
		public static IEnumerable<HardwareAccelerationMode> CreateAccelerationEnumerator()
		{
			List<HardwareAccelerationMode> hwAcceleration = new List<HardwareAccelerationMode>();

			try
			{
				NMHardwareAccelerationEnumerator hwEnumerator = new NMHardwareAccelerationEnumeratorClass();
				if (hwEnumerator != null)
				{
					for (int index = 0; index < hwEnumerator.Count; index++)
					{
						string type = hwEnumerator.get_TypeByIndex(index);

						if (hwEnumerator.get_IsSupported(type) == true)
						{
							if (type == "HardwareAcceleration.NVidiaCuda")
							{
								hwAcceleration.Add(HardwareAccelerationMode.NVIDIA);
							}
							else if (type == "HardwareAcceleration.AtiStream")
							{
								IsInterlacedForATI = hwEnumerator.get_IsInterlaced(type);
								hwAcceleration.Add(HardwareAccelerationMode.AMD);
							}
							else if (type == "HardwareAcceleration.IntelMsdk")
							{
								hwAcceleration.Add(HardwareAccelerationMode.Intel);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return hwAcceleration;
		}		

		/// <summary>
		/// Returns null instead of throwing when the factory cannot be created or the type is
		/// rejected. CreateProfileFromXml does the same for XML, while CreateProfile lets
		/// exceptions through.
		/// </summary>
		public static NMTTranscoderLib.INMTranscoderProfileGeneric CreateProfileNG(string type)
		{
			NMTTranscoderLib.INMTranscoderProfileGeneric tProfile = null;

			try
			{
				NMTTranscoderLib.INMProfileFactoryGeneric tProfileFactory = new NMTTranscoderLib.NMProfileFactoryGenericClass();
				tProfile = tProfileFactory.CreateProfileByType(type);
			}
			catch (Exception)
			{
			}

			return tProfile;
		}

		public static NMTTranscoderLib.INMTranscoderProfileGeneric CreateProfileFromXml(string xmlData)
		{
			NMTTranscoderLib.INMTranscoderProfileGeneric tProfile = null;

			try
			{
				NMTTranscoderLib.INMProfileFactoryGeneric tProfileFactory = new NMTTranscoderLib.NMProfileFactoryGenericClass();
				tProfile = tProfileFactory.CreateProfileByXml(xmlData);
			}
			catch (Exception)
			{
			}

			return tProfile;
		}

		public static NMTTranscoderLib.INMTranscoderProfile CreateProfile(string type)
		{
			NMTTranscoderLib.NMTranscoderProfileFactoryClass tProfileFactory = new NMTTranscoderLib.NMTranscoderProfileFactoryClass();
			return tProfileFactory.CreateProfile(type, null);
		}		

		/// <summary>
		/// Lazy depth-first, pre-order walk in which each child is yielded before its own children.
		/// For a root with children B (which has child C) and D, the order is B, C, D. The root
		/// itself is not included, and a null item yields nothing.
		/// </summary>
		public static IEnumerable<INMTranscoderItemConfigurator> Descendants(this INMTranscoderItemConfigurator item)
		{
			if (item != null)
			{
				int childCount = item.GetChildItemCount();
				for (int i = 0; i < childCount; i++)
				{
					INMTranscoderItemConfigurator childItem = item.GetChildItemConfigurator(item.GetChildItemId(i));
					yield return childItem;	

					foreach (var child in childItem.Descendants())
					{
						yield return child;
					}
                     
				}
			}
		}

		public static IEnumerable<ChaptersHelper.Chapter> GetAllChapters(this INMTranscoder transcoder)
		{
			INMTranscoderItemConfigurator item = transcoder.GetRootItemConfigurator();

			IEnumerable<ChaptersHelper.Chapter> chapters = null;

			// Returns null, not an empty sequence, when the transcoder has no root item; the root
			// is released after GetChapters returns.
			if (item != null)
			{
				chapters = ChaptersHelper.GetChapters(item, true);
				Marshal.ReleaseComObject(item);
			}

			return chapters;
		}
	}
}
