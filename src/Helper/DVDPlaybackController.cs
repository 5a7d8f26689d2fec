/*
 * Plays a DVD source through the inherited media player. On a first play, meaning anything other
 * than resuming the paused current item, it passes a setup callback. For title or angle entries,
 * that callback searches the disc's item tree for the item whose Id metadata equals the playing
 * title's UniqueId. It selects that item and its video streams, and keeps only the audio stream
 * whose index equals _currentAudioIndex. When the audio track changes during active playback, the
 * controller stores the new index, then stops and plays again with _position holding the old
 * position. Title shifts are passed to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.CommonContracts;
using NMPlaybackComponentLib;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Recode.Helper
{
	public sealed class DVDPlaybackController : GenericPlaybackController
	{
		/// <summary>
		/// View model that receives this controller's title shift requests.
		/// </summary>
		DVDPlaybackVM _dvdPlaybackVM;
		/// <summary>
		/// If setting, the DVDPlaybackController playes back from this position.
		/// Set to <see cref="TimeSpan.Zero"/> after playback begins.
		/// </summary>
		TimeSpan _position = TimeSpan.Zero;

		public DVDPlaybackController(DVDPlaybackVM dvdPlaybackVM, RenderingTargetType renderingType = RenderingTargetType.WinHandle) : base(renderingType)
		{
			_dvdPlaybackVM = dvdPlaybackVM;
		}

		protected override IEnumerable<double> SpeedCycle
		{
			get { return new double[]{ -3, 1, 3}; }
		}

		/// <summary>
		/// Depth-first, pre-order search. A leaf root is tested itself, but a root with children is
		/// not; each child is tested before its own subtree is searched. For root R with children A
		/// (child A1) and B, the order is A, A1, B, and the first match wins. A null root or no
		/// match gives null.
		/// </summary>
		private static INMPCRTDirectAccessDvdItem LocateDVDItem(INMPCRTDirectAccessDvdItem root,Predicate<INMPCRTDirectAccessDvdItem> func)
		{
			if (root == null)
				return null;

			if (root.ChildItemCount == 0)
			{
				if (func(root))
					return root;
			}
			else
				for (int i = 0; i < root.ChildItemCount; i++)
				{
					INMPCRTDirectAccessDvdItem  childItem = root.get_ChildItemByIndex(i);
					if (func(childItem))
						return childItem;

					INMPCRTDirectAccessDvdItem tmpRoot  = LocateDVDItem(childItem, func);

					if (tmpRoot != null)
						return tmpRoot;

				}

			return null;
		}
	
		/*
			Search a DVD item by unique Id recursively in a DVD tree
		*/
		private INMPCRTDirectAccessDvdItem LocateDVDItem(INMPCRTDirectAccessDvdItem root, string uniqueIdToFind)
		{
			// Matches an item when its "DvdItem.MetaData.Id" value, turned into a string, compares
			// equal (case-sensitive) to the requested Id.
			return LocateDVDItem(root, item => item != null && string.Compare(item.ItemMetaInformation.GetValue("DvdItem.MetaData.Id").ToString(), uniqueIdToFind) == 0);
		}

		/// <summary>
		/// Returns the first item, in the same search order, that implements the selector interface
		/// and reports IsSelected.
		/// </summary>
		private INMPCRTDirectAccessDvdItem LocateSelectedDVDItem(INMPCRTDirectAccessDvdItem root)
		{
			return LocateDVDItem(root, item =>
			{
				INMPCRTDirectAccessDvdItemSelector selector = item as INMPCRTDirectAccessDvdItemSelector;
				return selector != null && selector.IsSelected;
			});
		}

		public void Stop(bool isNeedResetState = false)
		{
			// With the flag set, the state flags are forced to stopped before the base stop;
			// otherwise they are left to the base class.
			if (isNeedResetState)
			{
				this.IsStopped = true;
				this.IsPlaying = false;
				this.IsPaused = false;
			}

			base.Stop();
		}

		public override void Play(IMediaSource item, int rotate)
		{
			// Nothing happens when SetItem rejects the item.
			if (!SetItem(item))
				return;

			// A paused player on the same source just resumes, so the setup callback and stream
			// selection do not run again.
			if (IsPaused && currentSource == CurrentItem)
			{
				MediaPlayer.Play(); // resume
			}
			else
			{
				// setup? (first play only)
				UriWithSetupCallback.OnPlayerSetup si = new UriWithSetupCallback.OnPlayerSetup((media) =>
				{
					// The tree setup runs only for title or angle entries; other entries keep the
					// player's default selection.
					if (CurrentlyPlayingTitle is PttDvdTitle || CurrentlyPlayingTitle is PttDvdAngle) // is DVD playback as opposed to PDVD Playback
						media.RunSetupInterface<INMPCRTDirectAccessDvdItem>((dvdContainer) =>
						{
							// An empty container leaves the default selection in place.
							if (dvdContainer.ChildItemCount < 1)
								return;

							var root = dvdContainer.get_ChildItemByIndex(0);
							// Locate  DVD Item
							var infoItem = LocateDVDItem(root, CurrentlyPlayingTitle.UniqueId);

							if (infoItem != null)
							{
								var strChannelName = infoItem.ItemMetaInformation.GetValue("DvdItem.MetaData.Id").ToString();
								(root as INMPCRTDirectAccessDvdItemSelector).SelectRecursive = false;
								(infoItem as INMPCRTDirectAccessDvdItemSelector).Select = true;
								// Every video stream of the matched item is selected. Audio
								// streams are selected or deselected by comparing their
								// "DvdItem.MetaData.Index" with _currentAudioIndex, so for index 2
								// only the audio stream with index 2 stays selected. Streams of
								// other types are left unchanged.
								for (int i = 0; i < infoItem.ChildItemCount; i++)
								{
									var item1 = infoItem.get_ChildItemByIndex(i);
									var metaInfo = item1.ItemMetaInformation;
									string itemType = metaInfo.GetValue("DvdItem.MetaData.Type").ToString();
									if (itemType == "DvdItem.MetaData.Type.StreamVideo")
									{
										(item1 as INMPCRTDirectAccessDvdItemSelector).Select = true;
									}
									else if (itemType == "DvdItem.MetaData.Type.StreamAudio")
									{
										// Selecting only audio for the selected channel
										if (_currentAudioIndex == Convert.ToInt32(metaInfo.GetValue("DvdItem.MetaData.Index")))
											(item1 as INMPCRTDirectAccessDvdItemSelector).Select = true;
										else
											(item1 as INMPCRTDirectAccessDvdItemSelector).Select = false;
									}
								}
							}
						});
				});

				var src = new UriWithSetupCallback(currentSource.Uri.LocalPath, si, null);

				// Playback begins at _position, which is zero unless ChangeAudioTrack has set it
				// to the position before the restart.
				MediaPlayer.Play(src, "NMPC.SourceType.DVD..{4B4113EC-4603-4b89-BE65-F2DD971D15ED}", _position, StartPaused, rotate, true);
			}
		}

		protected override void ShiftTitle(bool shiftToNext)
		{
			_dvdPlaybackVM.ShiftTitle(shiftToNext);
		}

		protected override void ChangeAudioTrack()
		{
			if (CurrentAudioTrack != null)
			{
				// Stored before any restart, because the setup callback reads it when choosing the
				// audio stream.
				_currentAudioIndex = CurrentAudioTrack.InternalIndex;

				if (IsPaused || IsPlaying)
				{
					// The position is saved before stopping and reset to zero after Play returns,
					// so later plays start from the beginning.
					_position = Position;
					Stop(false);
					Play();
					_position = TimeSpan.Zero;
				}
			}
		}

		protected override void ChangeSubtitle()
		{
		}

		}
}
