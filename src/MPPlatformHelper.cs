using System;

namespace torneTec.PlatformManagement.Platforms
{
    public static class MPPlatformHelper
    {
        /// <summary>
        /// Asci code for letter 'A'
        /// </summary>
        const int Asci_A_Offset = 65;

        /// <summary>
        /// Creates processor name based on index, <see cref="CreateDefaultProcessorNameByIndex"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>String name of the processor</returns>
        public static string CreateDefaultProcessorNameByIndex(int value)
        {
            // Index 0 is always the master and index 1 the first slave, named without a postfix.
            if (value == 0)
            {
                return "MASTER";
            }
            if (value == 1)
            {
                return "SLAVE";
            }
            // Negative indexes fall through to the empty name at the end.
            if (value >= 2)
            {
                // Shifts to zero-based letters: index 2 becomes 1, giving "B", so the names run
                // SLAVE_B to SLAVE_Z for indexes 2 to 26.
                value--;
                string postfix = GetPostfix(value);
                // For 2 and all following the first postfix letter is decremented
                if (postfix.Length > 1)
                {
                    char[] chars = postfix.ToCharArray();
                    char a = (char)(chars[0] - 1);
                    chars[0] = a;
                    postfix = new string(chars);
                }
                return "SLAVE_" + postfix;
            }
            return "";
        }

        /// <summary>
        /// Recursivly call <see cref="GetPostfix"/> to create decimal value with characters to postfix of name.
        /// </summary>
        /// <param name="value">Remaining value which should be converted to digit(s)</param>
        /// <returns>String which should follow after basic name</returns>
        public static string GetPostfix(int value)
        {
            // Base-26 split: the quotient becomes the leading letters and the remainder the last
            // letter. Example: 27 gives quotient 1 ("B") and remainder 1 ("B"), so "BB".
            int cutting = value / 26;
            int remain = value % 26;

            // Stops the recursion; a value below 26 is one letter.
            if (cutting == 0)
            {
                return ConvertNrToDigit(remain);
            }
            // Recursive call of GetPostfix
            return GetPostfix(cutting) + ConvertNrToDigit(remain);
        }

        /// <summary>
        /// Converts given number to letter
        /// </summary>
        /// <param name="number">Number which should be converted, skipped if not between (0;25)</param>
        /// <returns>Available string with one char</returns>
        public static string ConvertNrToDigit(int number)
        {
            string retVal = "";
            // Out-of-range numbers give an empty string, not a character outside 'A'..'Z'.
            if ((number >= 0) && (number < 26))
            {
                retVal = new string((char)(number + Asci_A_Offset), 1);
            }
            return retVal;
        }
    }
}
