/*
 * Chooses devices and profiles for a media source type. CreateDeviceListForMediaType wraps a job
 * manager's selectable devices in presenters with two icons each, and GetOptionsInstance maps a
 * media type to its stored options object. GetDefaultDevice combines both to pick a device from
 * the remembered name, then from the options' default GUID, then the list's first entry. The
 * profile methods read and write the remembered profile GUID through the same options object and
 * find a presenter by that GUID.
 */
#region Using Directives

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper.SubOptions;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;

#endregion Using Directives

namespace Ellemex.Recode.Helper
{
    public static class RecodeDeviceSelector
    {
        #region Constants

        /// <summary>
        /// Maps a device GUID string to a pair of icon file names under Resources/Icons; Item1
        /// becomes DevicePresenter's first image and Item2 its second.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, string>> deviceThumbnails = new Dictionary<string, Tuple<string, string>>
        {
            {"24507F08-2D2A-4B16-A551-7DDAFF84D9EB", new Tuple<string, string>("Audio Quarter32.png", "Audio Quarter24.png")},
            {"87FAECB3-AE94-406E-8B3E-ABD4319D81E6", new Tuple<string, string>("Video32.png", "Video24.png")},
            {"E4A3F917-BF93-4E05-B411-ED529835FB39", new Tuple<string, string>("Blank DVD32.png", "Blank DVD24.png")},
            {"613352B8-656A-4D17-A2E7-BDF26CE09F19", new Tuple<string, string>("Tablet32.png", "Tablet24.png")},
            {"81D0B93B-ADC9-4026-8ED3-545AA1AE7A83", new Tuple<string, string>("Dell Thunder32.png", "Dell Thunder24.png")},
            {"CA14E63E-6401-4D25-92B9-768FE49BB6C8", new Tuple<string, string>("Game Saves32.png", "Game Saves24.png")},
            {"F9121A91-C5D4-4948-B26A-3F493DD02B38", new Tuple<string, string>("iPod32.png", "iPod24.png")}
        };

        #endregion Constants

        #region Methods

        /// <summary>
        /// Every device from DeviceHelper.SelectableDevices must have its GUID as a key in
        /// deviceThumbnails, or the indexer throws KeyNotFoundException; the pack URIs load the
        /// icons as resources of the RecodeCore assembly.
        /// </summary>
        public static ObservableCollection<DevicePresenter> CreateDeviceListForMediaType(MediaSourceType mediaType, RecodeJobManager jobManager)
        {
            return new ObservableCollection<DevicePresenter>(
                DeviceHelper.SelectableDevices(jobManager, mediaType, true).Select(i => new DevicePresenter(i, mediaType, new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/" + deviceThumbnails[i.GUID].Item1)), new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/" + deviceThumbnails[i.GUID].Item2)))));
        }

        public static IStorableJobOptions GetOptionsInstance(MediaSourceType mediaType)
        {
            // DVD and BD share one options object; a type without a case yields null, which
            // callers treat as having no stored choices.
            switch (mediaType)
            {
                case MediaSourceType.Disc:
                    return Locator.Options.DiscRipping;

                case MediaSourceType.VideoFile:
                    return Locator.Options.Transcoding;

                case MediaSourceType.DVD:
                case MediaSourceType.BD:
                    return Locator.Options.BD;

                case MediaSourceType.Audio:
                    return Locator.Options.Audio;
            }

            return null;
        }

        /// <summary>
        /// Tries three sources in order and stops at the first hit: a device whose Name equals the
        /// last selected name, one whose GUID equals DefaultDeviceGUID, then the first listed
        /// device. If the stored name no longer matches any device, the default GUID is tried next.
        /// Returns null for a null job manager or an empty list.
        /// </summary>
        public static RecodeDevice GetDefaultDevice(this RecodeJobManager jobManager, MediaSourceType mediaType)
        {
            if (null == jobManager) return null;
            var storableJobOptions = GetOptionsInstance(mediaType);
            var preselectDeviceName = storableJobOptions != null ? storableJobOptions.LastSelectedDeviceName : String.Empty;
            var deviceList = CreateDeviceListForMediaType(mediaType, jobManager);
            RecodeDevice device = null;
            if (!string.IsNullOrEmpty(preselectDeviceName))
            {
                //lastSelectedDevice
                device = deviceList.Where(o => o.Name == preselectDeviceName).Select(o => o.RecodeDevice).FirstOrDefault();
            }

            if (null == device && storableJobOptions != null)
            {
                //recommended device
                device = deviceList.Where(o => o.GUID == storableJobOptions.DefaultDeviceGUID).Select(o => o.RecodeDevice).FirstOrDefault();
            }

            if (null == device)
            {
                //first device
                device = deviceList.Select(o => o.RecodeDevice).FirstOrDefault();
            }

            return device;
        }

        public static string GetPreselectedProfileGUID(MediaSourceType mediaType)
        {
            var storableJobOptions = GetOptionsInstance(mediaType);
            // Types without an options object yield an empty string rather than null.
            if (storableJobOptions == null)
            {
                return string.Empty;
            }

            return storableJobOptions.LastSelectedProfileGUID;
        }

        public static void SetPreselectedProfileGUID(MediaSourceType mediaType, string profileGUID)
        {
            var storableJobOptions = GetOptionsInstance(mediaType);
            // For unmapped media types this is a no-op, so nothing is remembered.
            if (storableJobOptions != null)
            {
                storableJobOptions.LastSelectedProfileGUID = profileGUID;
            }
        }

        public static ProfilePresenter GetProfilePresenterByGUID(IEnumerable<ProfilePresenter> objects, string guid)
        {
            // A null or empty GUID returns null without enumerating objects; otherwise the result
            // is the first presenter whose ProfileInfo.GUID matches, or null.
            if (!string.IsNullOrEmpty(guid))
            {
                return objects.Where(item => item.ProfileInfo.GUID == guid).FirstOrDefault();
            }

            return null;
        }

        #endregion Methods
    }
}
