/*
 * Presents encoder-dependent profile settings to the UI. The abstract base holds an optional owner
 * callback and reports a change both as a Value property notification and through that callback.
 * The list presenter pairs a profile attribute with a collection view of choices. Its factories
 * snap the stored value onto an available item, and it is visible only while the list has items.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Helper
{
  public abstract class ProfilePropertyPresenterBase<T> : NotifyPropertyBase
  {
    /// <summary>
    /// Set by each subclass constructor. When it is null, only the property-changed notification
    /// fires.
    /// </summary>
    protected Action<ProfilePropertyPresenterBase<T>> OnValueChanged;

    public abstract Visibility Visibility { get; }


    /// <summary>
    /// Notifies bindings first, then the owner callback, passing this presenter so one callback can
    /// serve several presenters.
    /// </summary>
    protected void ReportValueChanged()
    {
      ReportPropertyChanged("Value");
      if (OnValueChanged != null)
        OnValueChanged(this);
    }

    public virtual T Value { get; set; }
  }

  public class ListPropertyPresenter<T> : ProfilePropertyPresenterBase<T>
  {
    protected ProfileAttribute<T> Attribute { get; set; }

    /// <summary>
    /// The three encoder overloads differ only in the encoder property's value type. Each builds
    /// the choice view from the master attribute and encoder property, then hands off to the
    /// view-based Create; the int overload also forwards the isHE_ACC flag.
    /// </summary>
    public static ListPropertyPresenter<T> Create(ProfileAttribute<T> masterAttribute, ProfileAttribute<T> attribute, IEncoderProperty<T> EncoderProperty, Action<ProfilePropertyPresenterBase<T>> onValueChanged)
    {
      return Create(attribute, ViewFactory.EncoderDependantView(masterAttribute, EncoderProperty), onValueChanged);
    }

    public static ListPropertyPresenter<T> Create(ProfileAttribute<T> masterAttribute, ProfileAttribute<T> attribute, IEncoderProperty<int> EncoderProperty, Action<ProfilePropertyPresenterBase<T>> onValueChanged, bool isHE_ACC = false)
    {
      return Create(attribute, ViewFactory.EncoderDependantView(masterAttribute, EncoderProperty, null, isHE_ACC), onValueChanged);
    }

    public static ListPropertyPresenter<T> Create(ProfileAttribute<T> masterAttribute, ProfileAttribute<T> attribute, IEncoderProperty<double> EncoderProperty, Action<ProfilePropertyPresenterBase<T>> onValueChanged)
    {
      return Create(attribute, ViewFactory.EncoderDependantView(masterAttribute, EncoderProperty), onValueChanged);
    }

    public static ListPropertyPresenter<T> Create(ProfileAttribute<T> attribute, System.ComponentModel.ICollectionView items, Action<ProfilePropertyPresenterBase<T>> onValueChanged)
    {
      var presenter = new ListPropertyPresenter<T>(attribute, items, onValueChanged);
      // Assigning through Value writes the adjusted selection back into the attribute. When it
      // differs from the stored one, this already fires the owner callback during creation.
      presenter.Value = ViewFactory.UpdateCurrentSelection(presenter.Items, presenter.Value);
      return presenter;
    }

    /// <summary>
    /// Creates a simple list and updates the current selection for simple types.
    /// </summary>
    public static ListPropertyPresenter<T> CreateSimple(ProfileAttribute<T> attribute, System.ComponentModel.ICollectionView items, Action<ProfilePropertyPresenterBase<T>> onValueChanged)
    {
      var presenter = new ListPropertyPresenter<T>(attribute, items, onValueChanged);
      presenter.Value = ViewFactory.UpdateCurrentSelectionSimpleType(presenter.Items, presenter.Value);
      return presenter;
    }

    /// <summary>
    /// Private, so instances come only from the factories, which align the initial selection with
    /// the items.
    /// </summary>
    private ListPropertyPresenter(ProfileAttribute<T> attribute, System.ComponentModel.ICollectionView items, Action<ProfilePropertyPresenterBase<T>> onValueChanged)
    {
      this.Attribute = attribute;
      this.Items = items;
      this.OnValueChanged = onValueChanged;
    }

    public override Visibility Visibility
    {
      get { return Items == null || Items.IsEmpty ? Visibility.Collapsed : Visibility.Visible;  }
    }

    public System.ComponentModel.ICollectionView Items { get; protected set; }

    public override T Value
    {
      get { return Attribute.ID; }
      set
      {
        // Compared with Equals, so value types compare by value. An unchanged value is neither
        // written nor reported.
        if (!Attribute.ID.Equals(value))
        {
          Attribute.ID = value;
          ReportValueChanged();
        }
      }
    }
  }
}
