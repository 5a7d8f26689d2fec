// One profile setting: its current value (ID), and on a master profile the values it allows (SupportedItems).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.JobManager
{
    /// <summary>
    /// Untyped access to a profile setting, used to copy, compare and store all settings of a profile alike.
    /// </summary>
    internal interface IProfileAttribute
    {
        /// <summary>
        /// The value as stored in XML: the ID, followed by ":number" when it holds a custom number.
        /// </summary>
        string Text { get; set; }

        void LoadSupported(string text);

        void CopyValue(IProfileAttribute source);

        bool ValueEquals(IProfileAttribute other);
    }

    /// <summary>
    /// A selectable value of a setting. Items are shared per value (see <see cref="Create"/>), so captions,
    /// licence states and blocking set once apply to every list that shows the value.
    /// </summary>
    public class ProfileAttributeItem<T>
    {
        public static readonly Dictionary<T, ProfileAttributeItem<T>> dict = new Dictionary<T, ProfileAttributeItem<T>>();

        private ProfileAttributeItem(T id)
        {
            ID = id;
            Caption = id == null ? string.Empty : Convert.ToString(id, CultureInfo.InvariantCulture);
            NumValue = ToNumber(id);
            LicenseLim = RecodeLimitationState.Available;
        }

        public T ID { get; private set; }

        public string Caption { get; set; }

        /// <summary>
        /// Numeric meaning of the value: the enum's number (bit/s, Hz, fps * 1000, width * 10000 + height, MB ...),
        /// an integer itself, a double times 1000.
        /// </summary>
        public int NumValue { get; internal set; }

        public bool IsBlocked { get; set; }

        public RecodeLimitationState LicenseLim { get; set; }

        public static ProfileAttributeItem<T> Create(T id)
        {
            if (id == null)
            {
                return new ProfileAttributeItem<T>(id);
            }

            lock (dict)
            {
                ProfileAttributeItem<T> item;
                if (!dict.TryGetValue(id, out item))
                {
                    item = new ProfileAttributeItem<T>(id);
                    dict[id] = item;
                }
                return item;
            }
        }

        /// <summary>
        /// The numeric meaning of <paramref name="id"/>, as given to its item by the catalogue if it has one.
        /// </summary>
        internal static int NumberOf(T id)
        {
            if (id != null)
            {
                lock (dict)
                {
                    ProfileAttributeItem<T> item;
                    if (dict.TryGetValue(id, out item))
                    {
                        return item.NumValue;
                    }
                }
            }
            return ToNumber(id);
        }

        private static int ToNumber(T id)
        {
            object value = id;
            if (value == null)
            {
                return 0;
            }
            if (value is double)
            {
                return (int)Math.Round((double)value * 1000);
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Caption;
        }
    }

    /// <summary>
    /// A profile setting of type T (an enum, int? or double?).
    /// </summary>
    public class ProfileAttribute<T> : IProfileAttribute
    {
        private readonly List<ProfileAttributeItem<T>> _supportedItems = new List<ProfileAttributeItem<T>>();

        protected int _customNumValue;

        public ProfileAttribute()
        {
        }

        public ProfileAttribute(T id)
        {
            ID = id;
        }

        public T ID { get; set; }

        public int NumValue
        {
            get { return GetNumValue(); }
            set { _customNumValue = value; }
        }

        /// <summary>
        /// The allowed values; empty unless this is a setting of a master profile.
        /// </summary>
        public IEnumerable<ProfileAttributeItem<T>> SupportedItems
        {
            get { return _supportedItems; }
        }

        public IEnumerable<T> SupportedIDs
        {
            get { return _supportedItems.Select(i => i.ID); }
        }

        /// <summary>
        /// Sets the value from text typed by the user or read from a file.
        /// </summary>
        public virtual void LoadFromString(string value)
        {
            T id;
            if (TryParse(value, out id))
            {
                ID = id;
            }
        }

        /// <summary>
        /// Returns the allowed number nearest to <paramref name="value"/> (the lower one on a tie); values that
        /// only select a mode (automatic, not set: numbers of 0 or less) don't count. Without allowed numbers the
        /// value is returned unchanged.
        /// </summary>
        public int GetValueWithinAllowedRange(int value)
        {
            var allowed = _supportedItems.Select(i => i.NumValue).Where(n => n > 0).ToList();
            if (allowed.Count == 0)
            {
                return value;
            }
            return allowed.OrderBy(n => Math.Abs((long)n - value)).ThenBy(n => n).First();
        }

        public void CopyFrom(ProfileAttribute<T> source)
        {
            if (source != null)
            {
                ID = source.ID;
                _customNumValue = source._customNumValue;
            }
        }

        protected virtual int GetNumValue()
        {
            return ProfileAttributeItem<T>.NumberOf(ID);
        }

        protected virtual bool HasCustomNumber
        {
            get { return false; }
        }

        protected static bool TryParse(string text, out T value)
        {
            value = default(T);
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (string.IsNullOrWhiteSpace(text))
            {
                return type != typeof(T);
            }
            try
            {
                object parsed = type.IsEnum
                    ? Enum.Parse(type, text.Trim(), true)
                    : Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                value = (T)parsed;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Format(T value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        string IProfileAttribute.Text
        {
            get
            {
                string text = Format(ID);
                return HasCustomNumber ? text + ":" + _customNumValue.ToString(CultureInfo.InvariantCulture) : text;
            }
            set
            {
                string[] parts = (value ?? string.Empty).Split(':');
                T id;
                if (TryParse(parts[0], out id))
                {
                    ID = id;
                }
                int number;
                if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    _customNumValue = number;
                }
            }
        }

        /// <summary>
        /// Reads the allowed values: IDs separated by blanks, each optionally followed by ":number" to give the
        /// value its numeric meaning.
        /// </summary>
        void IProfileAttribute.LoadSupported(string text)
        {
            _supportedItems.Clear();
            foreach (string entry in (text ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                T id;
                if (!TryParse(parts[0], out id) || id == null)
                {
                    continue;
                }
                var item = ProfileAttributeItem<T>.Create(id);
                int number;
                if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    item.NumValue = number;
                }
                _supportedItems.Add(item);
            }
        }

        void IProfileAttribute.CopyValue(IProfileAttribute source)
        {
            CopyFrom(source as ProfileAttribute<T>);
        }

        bool IProfileAttribute.ValueEquals(IProfileAttribute other)
        {
            var attribute = other as ProfileAttribute<T>;
            return attribute != null && Equals(ID, attribute.ID) && NumValue == attribute.NumValue;
        }
    }

    /// <summary>
    /// An enum setting whose one "custom" member stands for a number of the user's own (a size in MB, say):
    /// NumValue then returns that number instead of the member's.
    /// </summary>
    public class ProfileEnumAttribute<T> : ProfileAttribute<T> where T : struct
    {
        private readonly T _customId;

        public ProfileEnumAttribute(T id, T customId)
            : base(id)
        {
            _customId = customId;
        }

        /// <summary>
        /// A member name selects that member; a number selects the custom member with that number.
        /// </summary>
        public override void LoadFromString(string value)
        {
            int number;
            bool isNumber = int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out number);
            T id;
            if (!isNumber && TryParse(value, out id))
            {
                ID = id;
                return;
            }
            ID = _customId;
            _customNumValue = isNumber ? number : 0;
        }

        protected override int GetNumValue()
        {
            return HasCustomNumber ? _customNumValue : base.GetNumValue();
        }

        protected override bool HasCustomNumber
        {
            get { return ID.Equals(_customId); }
        }
    }
}
