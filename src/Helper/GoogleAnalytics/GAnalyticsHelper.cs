/*
 * Gates all usage-statistics traffic behind one cached consent check and forwards screen views,
 * events and custom data to a single shared tracker manager. StartGATrack hands the tracker its
 * startup data. TrackEvent, TrackPageView and TrackCustomData send items, and StopGATrack ends
 * tracking. Every public call returns without doing anything when collection is not allowed.
 * StartGATrack, StopGATrack and the three Track methods trace exceptions as warnings rather than
 * throwing them.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Ellemex.License;
using Ellemex.Recode.Helper.RegistryHelper;
namespace Ellemex.Recode.Helper.GoogleAnalytics
{
    public sealed class GAnalyticsHelper
    {
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares this one instance and
        /// its cached consent result.
        /// </summary>
        private static GAnalyticsHelper _instance = new GAnalyticsHelper();
        /// <summary>
        /// Null means not yet evaluated. The first read of CanCollectData fills it and nothing
        /// resets it, so a later change to the licence or the usage-statistics setting is only seen
        /// in a new process.
        /// </summary>
        private bool? canCollectData = null;

        private NeGA.TrackerManager _trackerManager = new NeGA.TrackerManager();

        private GAnalyticsHelper()
        {
        }

        public static GAnalyticsHelper Instance
        {
            get
            {
                return GAnalyticsHelper._instance;
            }
        }

        public bool CanCollectData
        {
            get
            {
                if (!this.canCollectData.HasValue)
                {
                    // Both conditions must hold: the licence limitation value must be above zero,
                    // and the user's usage-statistics flag must be on.
                    canCollectData = LicenseHelper.GetLimitation(LicenseLimitationId.AllowGoogleAnalytics) > 0 && RegistryHelper.RegistryHelper.IsEnableUsageStatistics;
                }

                return this.canCollectData == true;
            }
        }

        #region StartGATrack
        public void StartGATrack(string appName, string appVersion)
        {
            try
            {
                if (!CanCollectData)
                {
                    return;
                }

                // The primary screen's pixel size is sent as a "WidthxHeight" string, for example
                // 1920x1080.
                System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                var startupInfo = new NeGA.StartupInfo
                {
                    TrackingId = EllemexReocdeTrack.TrackingId,
                    ClientId = EllemexReocdeTrack.GetClientId(),
                    Domain = EllemexReocdeTrack.Domain,
                    AppName = appName,
                    AppVersion = appVersion,
                    OneSessionCount = EllemexReocdeTrack.GetSessionCount(),
                    Solution = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}x{1}", rect.Width, rect.Height)
                };

                _trackerManager.StartAnalyticsTrack(startupInfo);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }

        }
        #endregion

        public void StopGATrack()
        {
            try
            {
                if (!CanCollectData)
                {
                    return;
                }

                _trackerManager.StopAnalyticsTrack();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
        }

        #region TrackEvent
        public void TrackEvent(string category, string action, string label, string screen = GAnalyzeStringScreen.GlobalOutputSettings)
        {
            try
            {
                if (!CanCollectData)
                {
                    return;
                }

                // A null or empty category drops the event silently. The screen defaults to the
                // Global Output Settings screen name.
                if (String.IsNullOrEmpty(category))
                {
                    return;
                }

                var trackItem = new NeGA.TrackEvent()
                {
                    Category = category,
                    Action = action,
                    Label = label,
                    Screen = screen
                };

                _trackerManager.TrackItem(trackItem);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }

        }
        #endregion

        #region TrackPageView
        public void TrackPageView(string title, string path)
        {
            try
            {
                if (!CanCollectData)
                {
                    return;
                }

                if (String.IsNullOrEmpty(title))
                {
                    return;
                }

                // The title is sent as the screen name and the path as the page URL. A null or
                // empty title means nothing is sent.
                var trackItem = new NeGA.TrackPageView()
                {
                    Screen = title,
                    PageUrl = path
                };

                _trackerManager.TrackItem(trackItem);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }

        }
        #endregion

        #region TrackCustomData

        /// <summary>
        /// Send custom data.
        /// </summary>
        /// <param name="position">Position in the trackerObject of GA.</param>
        /// <param name="value">Value of the custom data.</param>
        public void TrackCustomData(uint position, string value, string screen = GAnalyzeStringScreen.UserData)
        {
            try
            {
                if (!CanCollectData)
                {
                    return;
                }

                // Only positions 1 to 20 are accepted. For example, 0 or 21 returns without
                // sending, while ProductType (1) passes.
                if (position < 1 || position > 20)
                {
                    return;
                }

                var trackItem = new NeGA.TrackCustomData()
                {
                    Position = position,
                    Screen = screen,
                    Value = value
                };

                _trackerManager.TrackItem(trackItem);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Sends the licensed product name as custom data at most once every 30 days, using the
        /// last-send time kept in the saved options.
        /// </summary>
        public void SendCustomDataProductType()
        {
            if (!CanCollectData)
            {
                return;
            }

            DateTime lastSendProductTypeTime = Locator.Options.GAnalyzeSettings.LastSendProductTypeTime;
            DateTime now = DateTime.Now;

            // Days counts whole days only, so 29 days and 23 hours gives 29 and nothing is sent.
            // At 30 or more the name is sent.
            if (now.Subtract(lastSendProductTypeTime).Days >= 30)
            {
                string productName = LicenseHelper.GetProductName();
                if (!String.IsNullOrEmpty(productName))
                {
                    TrackCustomData(GAnalyzeCustomDataIndex.ProductType, productName);
                }

                // The timestamp is stored and saved even when the product name is empty, so the
                // next attempt also waits another 30 days.
                Locator.Options.GAnalyzeSettings.LastSendProductTypeTime = now;
                Locator.Options.Save();
            }
        }
    }
}
