// Stand-in for the maker's Ellemex.License web link service; not the real library. It knows no links.
using System.Diagnostics;
using System.Globalization;

namespace Ellemex.License
{
    public enum WebLinkId
    {
        None,
        WeblinkGlobalEllemexReadWriteEngine,
        ForWindows_WithDisc_AdDialog
    }

    public class CWebLinkAdapter
    {
        private readonly WebLinkId _linkId;
        private readonly CultureInfo _culture;

        public CWebLinkAdapter(WebLinkId linkId, CultureInfo culture)
        {
            _linkId = linkId;
            _culture = culture;
        }

        /// <summary>No link is registered here, so every id gives an empty address.</summary>
        public string GetURL()
        {
            return string.Empty;
        }

        /// <summary>Opens nothing: there is no page for any link.</summary>
        public void OpenPage()
        {
            Trace.WriteLine(string.Format("Web link {0} ({1}) has no page here.", _linkId, _culture));
        }
    }
}
