// Event signatures of the view models: a request to focus a view's default button, and the request of
// a DVD job to open its advanced quality settings.
using System;

namespace Ellemex.Recode.ViewModels
{
    public delegate void MoveFocusToDefaultButton(object sender, EventArgs e);

    public delegate void ExpandAdvancedQualitySettings(object sender, EventArgs e);
}
