using System.Globalization;

namespace Fentato.Engine
{
    public class StringManager 
    {
        #region Singleton
        private static StringManager instance = new StringManager();
        public static StringManager Instance { get { return instance; } }
        private StringManager() { }
        #endregion

        #region Fields and Properties

        private string[] intStrings;
        public string[] IntStrings { get { return intStrings; } }

        #endregion


        #region Initialization
        /// <summary>
        /// Maps value v to index v - minValue, so min 5 and max 10 gives six strings and "7" sits
        /// at index 2. Each call replaces the earlier table, and a max below min makes the size
        /// negative and throws.
        /// </summary>
        public void AllocateIntegerStrings(int minValue, int maxValue)
        {
            // since our lists are zero indexed, we add 1 to maxValue - minValue to create the list and then assign indeces starting with 0
            intStrings = new string[maxValue - minValue + 1]; 
            for (int i = minValue; i <= maxValue ; ++i)
            {
                intStrings[i - minValue] = i.ToString();
            }
        }

        /// <summary>
        /// Shares the same table as AllocateIntegerStrings, so calling both keeps only the last
        /// result.
        /// </summary>
        public void AllocateIntegerStringsWithSeparators(int minValue, int maxValue)
        {
            // Fixed to en-US with groups of three and no decimals, so 1234567 becomes "1,234,567"
            // whatever the console's region.
            NumberFormatInfo nfi = new CultureInfo("en-US").NumberFormat;
            int[] groupSizes = { 3 };
            nfi.NumberGroupSizes = groupSizes;
            nfi.NumberGroupSeparator = ",";
            nfi.NumberDecimalDigits = 0;

            // since our lists are zero indexed, we add 1 to maxValue - minValue to create the list and then assign indeces starting with 0
            intStrings = new string[maxValue - minValue + 1]; 
            for (int i = minValue; i <= maxValue; ++i)
            {
                // Because the formatted number is used as a format string, any brace it contains
                // would make string.Format throw.
                intStrings[i - minValue] = string.Format(i.ToString("N",nfi)); ;
            }
        }
        #endregion
    }
}
