namespace CompactHelper
{
    using System;

    public static class MathHelper
    {
        /// <summary>
        /// True when a and b differ by less than a small tolerance, so float rounding does not
        /// count as a difference.
        /// </summary>
        public static bool FloatEqual(float a, float b)
        {
            return Math.Abs(a - b) < 0.00001F;
        }
    }
}
