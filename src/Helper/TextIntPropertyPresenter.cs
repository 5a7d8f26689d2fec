/*
 * Edits an integer profile attribute as text. Entered numbers are snapped to the encoder's best
 * matching value, and text that does not parse stores null. The field is visible only when the
 * encoder property is supported and the attribute already holds a value.
 */
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;
using System.Windows;

namespace Ellemex.Recode.Helper
{
  public class TextIntPropertyPresenter : ProfilePropertyPresenterBase<string>
  {
    IEncoderProperty<int> _encoderProperty = null;
    private Visibility _visibility = Visibility.Collapsed;

    private ProfileAttribute<int?> Attribute { get; set; }

    public TextIntPropertyPresenter(ProfileAttribute<int?> attribute, IEncoderProperty<int> encoderProperty, System.Action<ProfilePropertyPresenterBase<string>> onValueChanged)
    {
      this.Attribute = attribute;
      this.OnValueChanged = onValueChanged;
      _encoderProperty = encoderProperty;

      if (encoderProperty != null && encoderProperty.IsSupported)
      {
        if (attribute.ID != null)
        {
          _visibility = Visibility.Visible;
        }
      }
    }

    public override Visibility Visibility
    {
      get { return _visibility; }
    }

    public override string Value
    {
      // A null ID gives an empty string, because ToString on an empty nullable returns one.
      get { return Attribute.ID.ToString(); }
      set
      {
        int id;
        // For example, "abc" stores null, "0" stores 0 unchanged, and any other number goes
        // through GetBestMatchingValue. The change is reported even when the stored value did not
        // change.
        if (int.TryParse(value, out id))
        {
          if (id != 0) // values <= 0 are only valid AT ALL if "disable" is set, in this case the v becomes 0
            id = NumericPropertiesHelper.GetBestMatchingValue(_encoderProperty, id);

          Attribute.ID = id;
        }
        else
        {
          Attribute.ID = null;
        }
        ReportValueChanged();
      }
    }
  }
}
