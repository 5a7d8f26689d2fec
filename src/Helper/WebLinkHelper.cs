/*
 * Opens a web page for a link id: CWebLinkAdapter supplies the URL for the current UI culture, and
 * the URL is passed to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Ellemex.License;

namespace Ellemex.Recode.Helper
{
    public static class WebLinkHelper
    {
        public static Boolean OpenWebLink(WebLinkId linkId)
        {
            var weblinkadapter = new CWebLinkAdapter(linkId, CultureInfo.CurrentUICulture);
            if (weblinkadapter == null)
                return false;

            Process.Start(weblinkadapter.GetURL());
            return true;
        }
    }
}
