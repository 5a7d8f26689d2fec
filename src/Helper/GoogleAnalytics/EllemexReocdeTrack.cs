/*
 * Supplies the fixed tracking identifiers and a per-installation client id that StartGATrack puts
 * into its startup data.
 */
using Ellemex.Recode.Helper.RegistryHelper;
using NeGA;
namespace Ellemex.Recode.Helper.GoogleAnalytics
{
    public class EllemexReocdeTrack
    {
        public const string TrackingId = "YOUR_GA_TRACKING_ID";
        public const string Domain = "www.vendor.example";
        public const int SessionCount = 450;
        private static string ClientId = string.Empty;

        public static string GetClientId()
        {
            ClientId = Locator.Options.GAnalyzeSettings.ClientId;

            if (string.IsNullOrEmpty(ClientId))
            {
                // A new GUID is generated only when no id is stored, and it is then saved, so the
                // same id is returned on every later run.
                Locator.Options.GAnalyzeSettings.ClientId = ClientId = System.Guid.NewGuid().ToString();
                Locator.Options.Save();
            }

            return ClientId;
        }

        public static int GetSessionCount()
        {
            return SessionCount;
        }
    }
}
