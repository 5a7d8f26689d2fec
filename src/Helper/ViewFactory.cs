/*
 * Builds WPF ICollectionView lists of profile attribute choices for settings controls, filtered by
 * what the current encoder property supports, and keeps a view's current item in step with a
 * profile value. The encoder-dependent overloads share one pattern: they return an empty view when
 * the attribute or encoder property is missing or unsupported. Otherwise they keep items whose ID
 * is a master item such as keeporiginal or whose value the encoder accepts, and wrap a snapshot
 * array in a new CollectionViewSource. The selection helpers move the view's current item to the
 * matching entry and return what actually ended up selected.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using System.Runtime.Remoting.Messaging;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Helper
{
    public static class ViewFactory
    {
        public static bool KeepOriginalFilter<T>(ProfileAttributeItem<T> item) 
        {
            if (item == null)
                return false;

            // The ID is compared through its lower-cased string form, so an enum member named
            // KeepOriginal matches regardless of casing.
            return item.ID.ToString().ToLower() == "keeporiginal";
        }

        public static T UpdateCurrentSelectionSimpleType<T>(this ICollectionView view, T value) 
        {
            if (view == null)
                return value;

            // update current view selection
            foreach (object item in view)
            {
                // When no item equals value, the current item is left where it was and that
                // previous item is returned instead of value.
                if (item.Equals(value))
                {
                    view.MoveCurrentTo(item);
                    break;
                }
            }

            return view.CurrentItem == null ? value : (T) view.CurrentItem;
        }

        public static T UpdateCurrentSelection<T>(this ICollectionView view, T value)
        {
            if (view == null)
                return value;

            // update current view selection
            foreach (ProfileAttributeItem<T> item in view)
            {
                if (item.ID.Equals(value))
                {
                    view.MoveCurrentTo(item);
                    break;
                }
            }

            // in the case of a custom value that is not in the list of items automatically adjust to nearby values.
            var viewCurrentItem = view.CurrentItem as ProfileAttributeItem<T>;
	        // If value is not in the list, the previously current item stays selected and its ID
	        // is returned, so the caller snaps to it; with no current item at all the requested
	        // value is passed back unchanged.
	        return (viewCurrentItem == null || viewCurrentItem.ID.Equals(value)) ? value : viewCurrentItem.ID;
        }

        public static void SetAttributeItem<T>(this ICollectionView view, string value, ProfileAttribute<T> profileAttribute)
        {
            if (view == null)
                return;

            foreach (ProfileAttributeItem<T> item in view)
            {
                // The first item whose caption matches exactly decides the ID; when none matches,
                // the text is parsed by the attribute itself as a custom value.
                if (item.Caption == value)
                {
                    profileAttribute.ID = item.ID;
                    return;
                }
            }

            profileAttribute.LoadFromString(value);
        }

        public  static ICollectionView EncoderIndependantView<T>(ProfileAttribute<T> attribute, ViewSortingMode sorting = ViewSortingMode.DontCare)
        {
            CollectionViewSource source = null;

            if (attribute == null)
                source = new CollectionViewSource();
            else
            {
                source = new CollectionViewSource() { Source = attribute.SupportedItems };
                if (sorting != ViewSortingMode.DontCare)
                {
                    // Sorting goes through the NumValue property by name, so every item in
                    // SupportedItems must expose it for the sort to work.
                    source.SortDescriptions.Add(new SortDescription("NumValue",
                        sorting == ViewSortingMode.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending));
                }
            }
            return source.View;
        }

        public delegate bool CustomFilter<T>(ProfileAttributeItem<T> item);
        public static ICollectionView EncoderIndependantView<T>(ProfileAttribute<T> attribute, CustomFilter<T> CustomFilter)
        {
            if (attribute != null)
            {
                // The filtered sequence is passed without ToArray, so the filter runs when the
                // view enumerates its source rather than once here.
                return new CollectionViewSource() {Source = attribute.SupportedItems.Where(o => CustomFilter(o))}.View;
            }
            return new CollectionViewSource().View;
        }


        /// <summary>
        /// IDs in these lists pass the encoder filters without being checked against the encoder;
        /// the resolution view also lets custom through.
        /// </summary>
        private static string[] masterItems = new string[] {"keeporiginal"};
        private static string[] masterItemsCustom = new string[] { "keeporiginal", "custom" };

        public static ICollectionView EncoderDependantView<T>(ProfileAttribute<T> attribute, IEncoderProperty<T> encoderProperty, CustomFilter<T> CustomFilter = null)
        {
            // With a CustomFilter supplied, the HasSupportedItems check is skipped, because the
            // custom filter replaces the encoder check entirely.
            if (attribute == null || encoderProperty == null || !encoderProperty.IsSupported || (CustomFilter == null && !encoderProperty.HasSupportedItems()))
            {
                return new CollectionViewSource().View;
            }

            var filteredItems = attribute.SupportedItems.Where(a =>
            {
                // Without a custom filter, license-forbidden items are dropped first, even the
                // keeporiginal entry; after that an item stays if it is a master item or the
                // encoder accepts its ID.
                if(CustomFilter == null)
                    return !a.LicenseLim.Equals(RecodeLimitationState.Forbidden) && 
                  ((masterItems.Contains(a.ID.ToString().ToLower()) || (encoderProperty.SupportsValue(a.ID))));

                return CustomFilter(a);
            });
            return new CollectionViewSource() {Source = filteredItems.ToArray()}.View;
            
        }

        /// <summary>
        /// Variant for encoder properties that work on integers: items are tested by NumValue
        /// instead of by ID, and no license check is made.
        /// </summary>
        public static ICollectionView EncoderDependantView<T>(ProfileAttribute<T> attribute, IEncoderProperty<int> encoderProperty, CustomFilter<T> CustomFilter = null, bool isHE_ACC = false)
        {
            if (attribute == null || encoderProperty == null || !encoderProperty.IsSupported || (CustomFilter == null && !encoderProperty.HasSupportedItems()))
            {
                return new CollectionViewSource().View;
            }

            if (isHE_ACC)
            {
                //Bitrate <= 96kbps
                var HE_ACC_suppItems = new List<ProfileAttributeItem<AudioBitRate>>();
                var supportItems = attribute.SupportedItems.ToList();
                // Walks the supported items backwards and keeps those at or below 96000, so 128000
                // is left out while 96000 and 64000 remain; the final OrderBy restores ascending
                // order.
                for (int i = supportItems.Count - 1; i >= 0; i--)
                {
                    if (supportItems[i].NumValue <= 96000)
                        HE_ACC_suppItems.Add(supportItems[i] as ProfileAttributeItem<AudioBitRate>);
                }

                var item32 = ProfileAttributeItem<AudioBitRate>.Create(AudioBitRate.HighE32kBit);
                item32.Caption = "32";

                var item48 = ProfileAttributeItem<AudioBitRate>.Create(AudioBitRate.HighE48kBit);
                item48.Caption = "48";

                var item64 = ProfileAttributeItem<AudioBitRate>.Create(AudioBitRate.BitRate64kBit);
                item64.Caption = "64";

                //add the special bitrates for HE_AAC
                HE_ACC_suppItems.Add(item32);
                HE_ACC_suppItems.Add(item48);
                if (!HE_ACC_suppItems.Any(o => o != null && o.ID == AudioBitRate.BitRate64kBit))
                    HE_ACC_suppItems.Add(item64);

                // sort them accourding to the NumValue property
                var orderedList = HE_ACC_suppItems.Where(a =>
                {
                    // CustomFilter is not consulted in this branch; only master items and values
                    // the encoder accepts survive.
                    return (masterItems.Contains(a.ID.ToString().ToLower()) || (encoderProperty.SupportsValue(a.NumValue)));
                }).OrderBy(a => a.NumValue);

                return new CollectionViewSource() { Source = orderedList.ToArray() }.View;
            }
            else
            {
                var filteredItems = attribute.SupportedItems.Where(a =>
                {
                    if(CustomFilter == null)
                        return ((masterItems.Contains(a.ID.ToString().ToLower())) || (encoderProperty.SupportsValue(a.NumValue)));

                    return CustomFilter(a);
                });
                return new CollectionViewSource() { Source = filteredItems.ToArray() }.View;
            }
        }

        public static ICollectionView EncoderDependantView<T>(ProfileAttribute<T> attribute, IEncoderProperty<double> encoderProperty)
        {
            if (attribute == null || encoderProperty == null || !encoderProperty.IsSupported || !encoderProperty.HasSupportedItems())
            {
                return new CollectionViewSource().View;
            }

            var filteredItems = attribute.SupportedItems.Where(a =>
            {
                // NumValue is scaled down by 1000 before the encoder check, so an item with
                // NumValue 44100 is tested as 44.1.
                return ((masterItems.Contains(a.ID.ToString().ToLower())) || (encoderProperty.SupportsValue(a.NumValue / 1000.0)));
            });

            return new CollectionViewSource() { Source = filteredItems.ToArray() }.View;
        }


        public static ICollectionView EncoderDependantDoubleList(IEncoderProperty<double> encoderProperty, int from = 0, int till = 10, int step = 2)
        {
            if (encoderProperty == null || !encoderProperty.IsSupported || !encoderProperty.HasSupportedItems())
            {
                return new CollectionViewSource().View;
            }

            var retData = new List<double>();
            for (int index = from; index <= till; index += step)
            {
                // Each step is divided by till rather than by the range, so with the defaults 0,
                // 10, 2 the candidates are 0, 0.2, 0.4, 0.6, 0.8 and 1.0; only those the encoder
                // accepts are listed.
                double value = (double)index / (double)till;
                if (encoderProperty.SupportsValue(value))
                    retData.Add(value);
             }

            return new CollectionViewSource() { Source = retData }.View;
        }

        public static ICollectionView EncoderOnlyDependantView<T>(IEncoderProperty<T> encoderProperty)
        {
            // A view is built only when the encoder imposes no restriction; any other restriction
            // mode yields an empty list.
            if (encoderProperty == null || !encoderProperty.IsSupported || !encoderProperty.HasSupportedItems() || (encoderProperty.Restriction != PropertyRestriction.Infinite))
            {
                return new CollectionViewSource().View;
            }

            // The encoder's supported values are listed as they are, copied into an array by
            // ToArray below.
            var filteredItems = encoderProperty.SupportedValues.Select(a =>
            {
                return a;
            });

            return new CollectionViewSource() { Source = filteredItems.ToArray() }.View;
        }


        public enum ViewSortingMode { DontCare = 0, Ascending = 1, Descending = 2 };

        public static ICollectionView EncoderResolutionView<T>(ProfileAttribute<T> attribute, IEncoderProperty<int> encoderWidth, IEncoderProperty<int> encoderHeight)
        {
            if (attribute == null || encoderHeight == null || !encoderHeight.IsSupported || encoderWidth == null || !encoderWidth.IsSupported)
            {
                return new CollectionViewSource().View;
            }

            var filteredItems = attribute.SupportedItems.Where(a =>
            {
                // NumValue packs width times 10000 plus height, so 19201080 is tested as width
                // 1920 and height 1080, and both dimensions must be accepted.
                return (masterItemsCustom.Contains(a.ID.ToString().ToLower())) || (encoderWidth.SupportsValue(a.NumValue / 10000) && encoderHeight.SupportsValue(a.NumValue % 10000));
            });
            
            return new CollectionViewSource() {Source = filteredItems.ToArray()}.View;
        }
        }
}
