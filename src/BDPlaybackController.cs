/*
 * Drives playback of a disc source for the UI through the base controller's MediaPlayer. Play
 * either resumes a paused item or starts it afresh with a setup callback that runs
 * INMPCBDItemSelector to pick the title, angle and audio stream. ChangeAudioTrack records the new
 * audio index and restarts a paused or playing item. While it does so, _position serves as a
 * one-shot start offset that Play passes to the player. Title shifting is handed to the view model
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using NMPlaybackComponentLib;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Encoding;

namespace Ellemex.Recode
{
    /// <summary>
    /// Controller, which acts as an interface between UI and MediaPlayer
    /// </summary>
    public sealed class BDPlaybackController
        : GenericPlaybackController
    {
        /// <summary>
        /// Receives title shifts from ShiftTitle; it is stored as given and not checked for null
        /// here.
        /// </summary>
        private BDPlaybackVM _bdPlaybackVM;
        /// <summary>
        /// Start offset passed to MediaPlayer.Play on a fresh start. It is zero except while
        /// ChangeAudioTrack restarts playback, which sets it to the current position and clears it
        /// afterwards.
        /// </summary>
        private TimeSpan _position = TimeSpan.Zero;

        /// <summary>
        /// .ctor
        /// </summary>
        public BDPlaybackController(BDPlaybackVM bdPlaybackVM, RenderingTargetType renderingType = RenderingTargetType.WinHandle)
            : base(renderingType)
        {
            _bdPlaybackVM = bdPlaybackVM;
        }

        /// <summary>
        /// Speed values offered to the base class, -3, 1 and 3, the same as
        /// VideoPlaybackController; a new array is built on each read.
        /// </summary>
        protected override IEnumerable<double> SpeedCycle
        {
            get
            {
                return new double[] { -3d, 1d, 3d };
            }
        }

        /// <summary>
        /// Starts the playback or resumes it from stop.
        /// </summary>
        public override void Play(IMediaSource item, int rotate)
        {
            // When SetItem rejects the item, Play returns without touching the player.
            if (!SetItem(item))
                return;

            // Resume only applies when the player is paused and currentSource is still
            // CurrentItem; a different item, or a player that is not paused, goes through the full
            // start below.
            if (IsPaused && currentSource == CurrentItem)
            {
                MediaPlayer.Play();
            }
            else
            {
                // The lambda reads CurrentlyPlayingTitle and _currentAudioIndex when the player
                // invokes it, not when Play is called, so it sees whatever values are current at
                // that moment.
                UriWithSetupCallback.OnPlayerSetup setup = delegate(NMPCAdvancedMediaPlaybackClass mediaPlayer)
                                           {
                                               mediaPlayer.RunSetupInterface<INMPCBDItemSelector>((v) =>
                                                                                                  {
                                                                                                      // An angle selects its parent's index as title and
                                                                                                      // its own as angle; a plain title selects its index
                                                                                                      // with angle 0; anything else gives title 0, angle
                                                                                                      // 0. Example: an angle with InternalIndex 2 under an
                                                                                                      // item with InternalIndex 5 yields SelectTitle 5,
                                                                                                      // SelectAngle 2.
                                                                                                      if (CurrentlyPlayingTitle is PttBdTitle)
                                                                                                      {
                                                                                                          PttBdTitle t = CurrentlyPlayingTitle as PttBdTitle;
                                                                                                          if (t is PttBdAngle)
                                                                                                          {
                                                                                                              v.SelectTitle = (t.Parent as PttBdItem).InternalIndex;
                                                                                                              v.SelectAngle = t.InternalIndex;
                                                                                                          }
                                                                                                          else
                                                                                                          {
                                                                                                              v.SelectTitle = t.InternalIndex;
                                                                                                              v.SelectAngle = 0;
                                                                                                          }
                                                                                                      }
                                                                                                      else
                                                                                                      {
                                                                                                          v.SelectTitle = 0;
                                                                                                          v.SelectAngle = 0;
                                                                                                      }
                                                                                                      // The audio stream comes from _currentAudioIndex,
                                                                                                      // which ChangeAudioTrack updates before restarting.
                                                                                                      v.SelectAudioStream = _currentAudioIndex;
                                                                                                  }
                                                                                                  );
                                           };


                // The callback goes in the second constructor argument; VideoPlaybackController
                // passes null there and puts its callback in the third.
                UriWithSetupCallback uri = new UriWithSetupCallback(currentSource.Uri.LocalPath, setup, null);

                // Starts at _position with the pause state from StartPaused and the caller's
                // rotation.
                MediaPlayer.Play(uri,
                    "NMPC.SourceType.BDAV..{A79A4831-AD4B-4974-98B0-36F6A248B85C}",
                    _position,
                    StartPaused,
                    rotate,
                    true);
            }
        }

        /// <summary>
        /// Use shift on the playlist title VM
        /// </summary>
        /// <param name="shiftToNext"></param>
        protected override void ShiftTitle(bool shiftToNext)
        {
            // The view model performs the shift; this controller keeps no title state of its own.
            _bdPlaybackVM.ShiftTitle(shiftToNext);
        }

        /// <summary>
        /// Changes Audiotrack and restarts if was playing
        /// </summary>
        protected override void ChangeAudioTrack()
        {
            // With no track selected nothing changes, not even the stored index.
            if (CurrentAudioTrack != null)
            {
                _currentAudioIndex = CurrentAudioTrack.InternalIndex;

                // Only a paused or playing item is restarted; otherwise the new index is just kept
                // for the next start. Position is read before Stop. Example: playing at 00:12:30,
                // _position becomes 00:12:30 for the Play call, then returns to zero so later
                // plays start at the beginning.
                if (IsPaused || IsPlaying)
                {
                    _position = Position;
                    this.Stop();
                    this.Play();
                    _position = TimeSpan.Zero;
                }

            }
        }
    }
}
