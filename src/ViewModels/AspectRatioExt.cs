/*
 * Builds one aspect-ratio choice for the UI from resource IDs. The caption and description are
 * loaded as localized strings. Two bitmap icons come from the RecodeCore assembly's
 * Resources/Icons folder, both named after the same prefix.
 */
using Ellemex.Recode.CommonContracts.Encoding;
using System;
using System.Windows.Media.Imaging;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
    public class AspectRatioExt
    {
        public AspectRatioExt(AspectSelection id, string captionID, string descriptionID, string iconPrefix)
        {
            ItemCaption = StringLoader.Load(captionID);
            ItemDescription = StringLoader.Load(descriptionID);
            // For iconPrefix "Wide", this loads Icons/Wide.png and the next line loads
            // Icons/Wide_Preview.png. A missing image surfaces when the BitmapImage loads the URI.
            ItemIcon = new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/" + iconPrefix + ".png"));
            ItemPreviewIcon = new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/" + iconPrefix + "_Preview.png"));
            ID = id;
        }

        public string ItemCaption { get; set; }
        public string ItemDescription { get; set; }
        public BitmapImage ItemIcon { get; set; }
        public BitmapImage ItemPreviewIcon { get; set; }
        public AspectSelection ID { get; set; }
    }
}
