/*
 * Base of a tree of transcoder items, each wrapping a COM item configurator whose option set holds
 * the enabled flag, order, chapters, trim range, crop and generic profile. The constructor links
 * the tree: each new item becomes its parent's first child when the parent has none, and becomes
 * its previous sibling's next item, so children must be created in order. Each option access
 * fetches the option set from PttConfigurator, checks support where needed, releases the COM
 * objects and swallows exceptions, falling back to defaults. Changing Enabled cascades to the
 * children and then asks the root media source to refresh its size estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using NMTTranscoderLib;
using OptionsHelper = Ellemex.Recode.Helper.OptionsHelper;


namespace Ellemex.Recode.Encoding
{
	#region Base Classes

	/// <summary>
	/// Base Class for all PTT items.
	/// Implements Common behaviour of all items in Ptt Lib.
	/// Holds and manages OSR item and its options.
	/// Derives from <see cref="NotifyPropertyBase"/> to provide Notification about changes of property values.
	/// </summary>
    public abstract class PttItem : NotifyPropertyBase, IPttConfigurableItem, IItem, IDisposable, IMediaItem
	{
		#region Private Fields

		/// <summary>
		/// Tree links, set only in constructors: this item's own, or those of its later siblings
		/// and children.
		/// </summary>
		private PttItem _parent;
		private PttItem _next;
		private PttItem _previous;
		private PttItem _firstChild;

		/// <summary>
		/// Guards Dispose, so the children and the configurator are released only once.
		/// </summary>
		protected bool  _isDisposed;
		/// <summary>
		/// Starts true, and the constructor pushes it to the use-item option, so every new item
		/// begins enabled.
		/// </summary>
		protected bool  _isEnabled        = true;
		protected bool  _canChangeEnabled = true;

		#endregion // Private Fields

		#region Constructors/Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PttItem"/> class.
		/// </summary>
		/// <param name="_configurator">The _configurator.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="previous">The previous.</param>
		public PttItem(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous)
		{
			_parent              = parent;
			
			// Only the first child constructed becomes FirstChild. Later children are reached
			// through Next.
			if (_parent != null && _parent.FirstChild == null)
				_parent._firstChild = this;

			_previous            = previous;

			if (_previous != null)
				_previous._next = this;
			
			PttConfigurator = _configurator;
			
			// Failures here are ignored, which leaves the configurator's own use-item state as it
			// was.
			try
			{
				INMTranscoderOptions encoderOptions = PttConfigurator.GetItemOptions();
				if (encoderOptions != null)
				{
					INMTranscoderOptionUseItem option = OptionsHelper.GetSafeOption<INMTranscoderOptionUseItem>(encoderOptions,
						"NMT.Option.UseItem..{CC15DC07-B626-4ee8-892C-9B5819C304DA}");
					if (option != null)
					{
						option.SetUseItem(_isEnabled
							                  ? NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_ENABLED
							                  : NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_DISABLED);

						System.Runtime.InteropServices.Marshal.ReleaseComObject(option);
					}

					System.Runtime.InteropServices.Marshal.ReleaseComObject(encoderOptions);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="releaseManagedResources">true to release both managed and unmanaged resources, false to release only unmanaged resources</param>
		protected virtual void Dispose(bool releaseManagedResources)
		{
			if (_isDisposed)
				return;

			// Children are disposed before this item's configurator is released, so the recursion
			// covers the whole subtree.
			foreach (IItem it in Children)
			{
				((IDisposable)it).Dispose();
			}
			
			// The COM configurator is released only on explicit disposal, and the reference is
			// then set to null.
			if (releaseManagedResources && PttConfigurator != null)
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(PttConfigurator);
				PttConfigurator = null;
			}

			_isDisposed = true;
		}
		#endregion // Constructors/Destructors

		#region IMediaItem Members
		/// <summary>
		/// Base items report an empty crop. PttBdTitle overrides this with file-based detection.
		/// </summary>
		public virtual CropRect GetAutoDetectedCrop()
		{
			return new CropRect();
		}
		#endregion // IMediaItem Members

		#region IPttConfigurableItem Members

		public INMTranscoderItemConfigurator PttConfigurator { get; set; }

		#endregion

		#region IItem Members

		#region Name

		public virtual string Name { get; set; }
		
		#endregion

		#region Size

		public long Size
		{
			get; set;
		}

		#endregion

		#region Next

		public IItem Next { get { return _next; } }

		#endregion

		#region Parent

		public IItem Parent { get { return _parent; } }

		#endregion

		#region Previous

		public IItem Previous { get { return _previous; } }

		#endregion

		#region FirstChild

		public IItem FirstChild { get { return _firstChild; } }

		#endregion

		#region Children

		/// <summary>
		/// Lazily follows the sibling chain from _firstChild through Next, reading the links as it
		/// iterates.
		/// </summary>
		public IEnumerable<IItem> Children
        {
            get
            {
                IItem item = _firstChild;
                while (item != null)
                {
                    yield return item;
                    item = item.Next;
                }
            }
        }
		#endregion

		#region CanSetName

		public bool CanSetName { get; protected set; }

		#endregion

		#region Enabled

		public virtual bool Enabled { 
			
			get
			{
				return _isEnabled;
			}			
			
			set
			{
				// Only a real change runs SetEnabled. It then asks the root, if the root is an
				// IMediaSource, to recompute its estimated size.
				if (value != _isEnabled)
				{
					SetEnabled(value);

					IMediaSource mediaSource = GetRoot() as IMediaSource;
					if (mediaSource != null)
					{
						mediaSource.UpdateEstimatedSize();	
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets whether the enabled state can be changed.
		/// </summary>
		public virtual bool CanChangeEnabled
		{
			get { return _canChangeEnabled; }
			set
			{
				if (value != _canChangeEnabled)
				{
					_canChangeEnabled = value;
					ReportPropertyChanged("CanChangeEnabled");
				}
			}
		}

		#region IsRoot

		public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

		#endregion

		#region UniqueId

		public virtual string UniqueId { get; protected set; }

		#endregion

		#region Index

		/// <summary>
		/// Reads the order stored in the item options. The result is 0 when there is no
		/// configurator or no option set.
		/// </summary>
		public int Index
		{
			get
			{
				int iIndex = 0;
				if (PttConfigurator != null)
				{
					INMTranscoderOptions itemOptions = PttConfigurator.GetItemOptions();
					if (itemOptions != null)
					{
						iIndex = OptionsHelper.GetOrder(itemOptions);
						System.Runtime.InteropServices.Marshal.ReleaseComObject(itemOptions);
					}
				}

				return iIndex;
			}

			set
			{
				if (PttConfigurator != null)
				{
					INMTranscoderOptions itemOptions = PttConfigurator.GetItemOptions();
					if (itemOptions != null)
					{
						OptionsHelper.SetOrder(itemOptions, value);
						System.Runtime.InteropServices.Marshal.ReleaseComObject(itemOptions);
					}
				}

				// Raised even when there was no configurator or option set to write to.
				ReportPropertyChanged("Index");
			}
		} 

		#endregion

		/// <summary>
		/// Sets each immediate child's state through SetEnabled, which recurses into that child's
		/// own children. This item's flag is left untouched, and the root is not asked to update
		/// its size.
		/// </summary>
		public virtual void EnableAll(bool enable)
		{
			foreach (IItem it in IEnumerableItem.ImmediateChildren(this))
			{
				var p = it as PttItem;
				if (p != null)
				{
					p.SetEnabled(enable);
				}
			}
		}
		#region Chapters

		public IEnumerable<ChaptersHelper.Chapter> GetChapters()
		{
			// The empty sequence is returned when the option set or the chapter option is missing,
			// or when any call throws.
			IEnumerable<ChaptersHelper.Chapter> chapters = Enumerable.Empty<ChaptersHelper.Chapter>();
			try
			{
				INMTranscoderOptions optionSet = PttConfigurator.GetItemOptions();
				if (optionSet != null)
				{
					INMTranscoderOptionChapters option = OptionsHelper.GetSafeOption<INMTranscoderOptionChapters>(optionSet, "NMT.Option.Chapters..{C6394028-4D19-4B1B-9CBA-46DFA0923CEE}");
					if (option != null)
					{
						// ToList reads the whole sequence while the chapter option is still alive,
						// before it is released below.
						chapters = ChaptersHelper.GetChapters(option).ToList();
						System.Runtime.InteropServices.Marshal.ReleaseComObject(option);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(optionSet);
				}
			}
			catch (Exception)
			{
			}

			return chapters;
		}

		/// <summary>
		/// Writes are dropped without notice when the chapter option is unavailable or throws.
		/// </summary>
		public void SetChapters(IEnumerable<ChaptersHelper.Chapter> chapters)
		{
			try
			{
				INMTranscoderOptions optionSet = PttConfigurator.GetItemOptions();
				if (optionSet != null)
				{
					INMTranscoderOptionChapters option = OptionsHelper.GetSafeOption<INMTranscoderOptionChapters>(optionSet, "NMT.Option.Chapters..{C6394028-4D19-4B1B-9CBA-46DFA0923CEE}");
					if (option != null)
					{
						ChaptersHelper.SetChapters(option, chapters);
						System.Runtime.InteropServices.Marshal.ReleaseComObject(option);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(optionSet);
				}
			}
			catch (Exception)
			{
			}


		}

		#endregion

		/// <summary>
		/// Basic enable switching behaviour
		/// used as starting point for derived classes
		/// </summary>
		/// <param name="value">The value.</param>
		protected virtual void SetEnabled(bool value)
		{
		    // Children are updated first and on every call, even when this item's own flag already
		    // matches value.
		    EnableAll(value);

			if (_isEnabled != value)
			{
				try
				{
					INMTranscoderOptions itemOptions = PttConfigurator.GetItemOptions();
					if (itemOptions != null)
					{
						INMTranscoderOptionUseItem option = OptionsHelper.GetSafeOption<INMTranscoderOptionUseItem>(itemOptions,
							"NMT.Option.UseItem..{CC15DC07-B626-4ee8-892C-9B5819C304DA}");
						if (option != null)
						{
							option.SetUseItem(value ? NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_ENABLED : NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_DISABLED);

							System.Runtime.InteropServices.Marshal.ReleaseComObject(option);
						}

						System.Runtime.InteropServices.Marshal.ReleaseComObject(itemOptions);
					}
				}
				catch (Exception)
				{
				}
				// The managed flag and the notification follow the requested value whether or not
				// the option write succeeded.
				_isEnabled = value;

				ReportPropertyChanged("Enabled");
			}
		}

		/// <summary>
		/// The profile is applied only when the item options support the generic profile option.
		/// Otherwise nothing changes.
		/// </summary>
		public virtual void SetProfile(INMTranscoderProfileGeneric profile)
		{
			try
			{
				INMTranscoderOptions itemOptions = PttConfigurator.GetItemOptions();
				if (itemOptions != null)
				{
					if (OptionsHelper.IsOptionSupported(itemOptions, "NMT.Option.GenericProfile..{0C4FC8A3-7271-4791-99D7-197377058D9D}"))
						OptionsHelper.SetGenericProfile(itemOptions, profile);

					System.Runtime.InteropServices.Marshal.ReleaseComObject(itemOptions);
				}
			}
			catch (Exception)
			{ 
			}
		}
		/// <summary>
		/// Follows Parent links up to the item that has no parent, which may be this item itself.
		/// </summary>
		public IItem GetRoot()
        {
            IItem it = this;
            while (it.Parent != null)
            {
                it = it.Parent;
            }
            return it;
        }
		#endregion // IItem Members
		#region IMediaItem Members

		#region Duration

		public long Duration { get; protected set; }

		#endregion

		#region StreamType

		public string StreamType { get; protected set; }

		#endregion

		#region Trim

		public TrimRange Trim
		{

			get
			{
				// This default range is returned when the option set or the range option is
				// unavailable, or when a call fails.
				TrimRange range = new TrimRange();

				try
				{
					INMTranscoderOptions options = PttConfigurator.GetItemOptions();
					if (options != null)
					{
						if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Range..{90A21290-3F23-4786-A246-3D4C8E64AB30}"))
						{
							long lStartTimeInTicks = 0;
							long lEndTimeInTicks = 0;
							OptionsHelper.GetRange(options, ref lStartTimeInTicks, ref lEndTimeInTicks);
							// Converted with TimeSpan ticks of 100 ns each; for example,
							// 300,000,000 ticks is a 30 s start.
							range.Start = TimeSpan.FromTicks(lStartTimeInTicks);
							range.End = TimeSpan.FromTicks(lEndTimeInTicks);
						}

						System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
					}
				}
				catch (Exception)
				{
				}

				return range;
			}

			set
			{
				// Null is ignored and leaves the stored range unchanged.
				if (value == null)
					return;

				try
				{
					INMTranscoderOptions options = PttConfigurator.GetItemOptions();
					if (options != null)
					{
						if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Range..{90A21290-3F23-4786-A246-3D4C8E64AB30}"))
						{
							OptionsHelper.SetRange(options, value.Start.Ticks, value.End.Ticks);
						}

						System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		#region Crop

		/// <summary>
		/// A single path for both reading and writing the crop option. With set true it writes
		/// rect; otherwise it copies the option's values into rect. An unsupported option or a
		/// failure leaves rect as it was passed.
		/// </summary>
		private void GetSetCrop(ref CropRect rect, bool set)
        {
            try
            {
                INMTranscoderOptions options = PttConfigurator.GetItemOptions();
                if (options != null)
                {
                    if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Crop..{7CC64DC8-AA47-4825-9231-72CAD6B82E2A}"))
                    {
                        if (set)
                        {
                            OptionsHelper.SetCrop(options, rect);
                        }
                        else
                        {
                            OptionsHelper.GetCrop(options, ref rect);
                        }
                    }

					System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
                }

            }
            catch (Exception)
            {
            }   
        }


		/// <summary>
		/// The (auto) cropping that will be applied during encoding.
		/// Levels are in source pixels.
		/// </summary>
		public CropRect Crop
		{
			get
			{
				// Starts empty, so an unsupported or failing read gives an empty rect.
				CropRect rect = new CropRect();
				GetSetCrop(ref rect, false);

				return rect;
		    }

			set
			{
				if (value != null)
					GetSetCrop(ref value, true);
			}
		}

		#endregion
		
		#region CropAspect

		/// <summary>
		/// CropAspect, CropMode and Rotate are plain properties held on this object and are not
		/// written to the item options.
		/// </summary>
		public CropAspectRatio CropAspect { get; set; }

		#endregion
		#region CropMode

		public CropMode CropMode { get; set; }

		#endregion
		#region Rotate
		public int Rotate { get; set; }
		#endregion
		#endregion


		#region Misc
		/// <summary>
		/// Call this after construction. Name is replaced by GetItemDisplayName, which the base
		/// returns unchanged and derived items may override.
		/// </summary>
		public virtual void PostConstruct()
		{
			Name = GetItemDisplayName();
		}
		protected virtual string GetItemDisplayName()
		{
			return Name;
		}
		#endregion


		#region Static Misc

		/// <summary>
		/// Gets the format display string.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		protected static string GetFormatDisplayString(AudioEncoding format)
		{
			// AAC and Dolby use fixed resource strings. Every other format uses its localized enum
			// description.
			switch (format)
			{
				case AudioEncoding.AAC:
					return StringLoader.Load("idsHDAudio"); // HD-Audio
				
				case AudioEncoding.Dolby:
					return StringLoader.Load("idsAC3");
				
				default:
					return format.GetLocalizedDescription();
			}
		}

		/// <summary>
		/// Gets the channels display string.
		/// </summary>
		/// <param name="channels">The channels.</param>
		/// <returns></returns>
		protected internal static string GetChannelsDisplayString(int channels)
		{
			// Common layouts get names. Any other count becomes the number plus a suffix; for
			// example, 4 gives "4" followed by the idsChannelSuffix text.
			switch(channels)
			{
				case 1:
					return StringLoader.Load("idsMono");
				case 2:
					return StringLoader.Load("idsStereoShort");
				case 6:
					return "5.1";
				case 8:
					return "7.1";
				default:
					return String.Format("{0}{1}", channels, StringLoader.Load("idsChannelSuffix"));
			}
		}
		#endregion
	}
	#endregion


	/// <summary>
	/// Dictionary from metadata strings to values of T, with a fallback value for lookups that
	/// miss.
	/// </summary>
	internal class PttStringToTypeConverter<T> : Dictionary<string, T>
	{
		private T _defValue;

        public PttStringToTypeConverter(T defValue)
		{
			_defValue = defValue;
		}

		public T Convert(string value)
		{
			T val;
			// Null is checked first because Dictionary.TryGetValue throws on a null key.
			if (value == null || !TryGetValue(value, out val))
				val = _defValue;
			return val;
		}
	}
}
