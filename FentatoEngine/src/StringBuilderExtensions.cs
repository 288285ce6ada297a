using System;
using System.Linq;
using System.Text;

namespace Fentato.Engine
{
    public static class StringBuilderExtensions
    {
		private static readonly char[] _comma = new char[] {','};
		/// <summary>
		/// '0' sits at index 9, so rem + 9 covers remainders -9 to 9. Negative numbers produce
		/// negative remainders that hit the mirrored digits, so MinValue works without negation;
		/// for example, -3 maps to index 6, which is '3'.
		/// </summary>
		private static readonly char[] _digits = new char[] { '9', '8', '7', '6', '5', '4', '3', '2', '1', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
		
        /// <summary>
		/// Appends the int without allocating garbage.
		/// </summary>
		/// <returns>The string builder.</returns>
		/// <param name="stringBuilder">String builder.</param>
		/// <param name="number">Number.</param>
		public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, int number) {
			// Max number of digits is 10 - that catches all of int32's range.
			if (number < 0) { stringBuilder.Append('-'); }

			// The sign is appended before n is taken. Each higher digit is inserted at n, ahead of
			// the lower ones, and a comma goes in after every third digit only if more remain, so
			// 1234567 becomes "1,234,567".
			int n = stringBuilder.Length;
			int i = 0;
            do
            {
                int rem = number % 10;
                stringBuilder.Insert(n, _digits, (rem + 9), 1);
                number /= 10;
                ++i;

                if (i % 3 == 0)
                {
                    if (number != 0)
                        stringBuilder.Insert(n, _comma, 0, 1);
                }
            } while (number != 0);

			return stringBuilder;
		}
		
		/// <summary>
		/// Appends the long without allocating garbage.
		/// </summary>
		/// <returns>The string builder.</returns>
		/// <param name="stringBuilder">String builder.</param>
		/// <param name="number">Number.</param>
		public static StringBuilder AppendWithoutGarbage(this StringBuilder stringBuilder, long number) {
			// Max number of digits is 19 - that catches all of int64's range.
			if (number < 0) { stringBuilder.Append('-'); }

			int n = stringBuilder.Length;
			int i = 0;
            do
            {
                // The remainder of a long by 10 always fits in an int; the rest matches the int
                // version.
                int rem = (int)(number % 10);
                stringBuilder.Insert(n, _digits, (rem + 9), 1);
                number /= 10;
                ++i;

                if (i % 3 == 0)
                {
                    if (number != 0)
                        stringBuilder.Insert(n, _comma, 0, 1);
                }
            } while (number != 0);

			return stringBuilder;		
		}
	}
}
