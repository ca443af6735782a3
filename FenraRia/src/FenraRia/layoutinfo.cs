/*
 * Splits a given area into a top part of 15% of the height and a bottom part of 85%; a height of
 * 600 gives 90 and 510.
 */
namespace FenraRia
{
    class LayoutInfo
    {
        public static region
            _top = new region(),
            _bottom = new region();

        public static void init(double width, double height)
        {
            _top.Height = height * 0.15;
            _top.Width = width;

            _bottom.Height = height * 0.85;
            _bottom.Width = width;
        }
    }

    internal struct region
    {
        public double Width;
        public double Height;
    }
}
