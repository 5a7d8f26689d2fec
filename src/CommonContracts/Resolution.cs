// A picture size in pixels; compares by value and prints as "width x height".
namespace Ellemex.Recode.CommonContracts
{
    public class Resolution
    {
        public Resolution(int horizontal, int vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public int Horizontal { get; set; }

        public int Vertical { get; set; }

        /// <summary>
        /// Equal only to another Resolution with the same Horizontal and Vertical; null or any
        /// other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Resolution;
            return other != null && other.Horizontal == Horizontal && other.Vertical == Vertical;
        }

        public override int GetHashCode()
        {
            // Equal resolutions give equal hashes, for example 1920 x 1080 gives 19201080.
            return Horizontal * 10000 + Vertical;
        }

        public static bool operator ==(Resolution left, Resolution right)
        {
            // Checking left for null first makes null == null true and keeps Equals from being
            // called on a null left side.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Resolution left, Resolution right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // For example, 720 and 576 print as "720 x 576".
            return string.Format("{0} x {1}", Horizontal, Vertical);
        }
    }
}
