/*
 * Binds a boolean switch to an integer profile attribute, storing true as 1 and false as 0. The
 * switch is shown and enabled only when the encoder property is supported and the attribute
 * already holds a value.
 */
using System.Windows;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Helper
{
  public class BoolPropertyPresenter : ProfilePropertyPresenterBase<bool>
  {
    private ProfileAttribute<int?> Attribute { get; set; }

    private Visibility _visibility = Visibility.Collapsed;

    public BoolPropertyPresenter(ProfileAttribute<int?> masterAttribute, ProfileAttribute<int?> attribute, IEncoderProperty<int> encoderProperty, System.Action<ProfilePropertyPresenterBase<bool>> onValueChanged)
    {
      this.Attribute = attribute;
      this.OnValueChanged = onValueChanged;
      // Starts disabled and collapsed. A null or unsupported encoder property, or a null ID,
      // leaves it that way.
      this.IsEnabled = false;

      if (encoderProperty != null && encoderProperty.IsSupported)
      {
        if (attribute.ID != null)
        {
          _visibility = Visibility.Visible;
          IsEnabled = true;
        }
      }
    }

    public override Visibility Visibility
    {
      get { return _visibility; }
    }

    public bool IsEnabled { get; private set; }

    public override bool Value
    {
      get
      {
        int? value = Attribute.ID;
        // A null ID reads as false, and so does any number other than 1; for example, an ID of 2
        // gives false.
        return value != null && value == 1; // don't use GetValueOrDefault() here, assert non-null result value!!
      }
      set
      {
        var val = value ? 1 : 0;

        // An unchanged number is neither written nor reported, so setting the same value again
        // raises no change event.
        if (Attribute.ID != val)
        {
          Attribute.ID = val;
          ReportValueChanged();
        }
      }
    }
  }
}
