// Crop margins in source pixels (left, top, right, bottom); all zero means no cropping.
namespace Ellemex.Recode.CommonContracts
{
    public class CropRect
    {
        public CropRect()
        {
        }

        public CropRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public bool IsEmpty
        {
            get { return Left == 0 && Top == 0 && Right == 0 && Bottom == 0; }
        }
    }
}
