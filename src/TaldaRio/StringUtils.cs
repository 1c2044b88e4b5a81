using UnityEngine;

namespace TaldaRio
{
    class StringUtils
    {
        #region Public  Methods
        /// <summary>
        /// Null or empty input is returned as is. Only the first character changes and the rest is
        /// kept, e.g. "hELLO" becomes "HELLO".
        /// </summary>
        public static string Capitalize(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            // uppercase the first letter in the string and concatenate the rest
            return char.ToUpper(s.ToCharArray()[0]) + s.Substring(1);
        }

        /// <summary>
        ///     Rounds a big number into a string with a T,B,M,K at the end to denote Trillion,Billion, Million or thousand.
        ///     Example:
        /// 
        ///    0-999 = just displays the number.
        ///    1,000-999,999  = displays the number in thousands with a "K" at end.  Like 999.99K 
        ///    1,000,000-999,999,999 = displays the number in millions with a "M" at end like 999.99M
        ///    1,000,000,000-999,999,999,999 = displays the number in billions with a "B" at end like 999.99B
        ///    1,000,000,000,000+ =  displays the number in trillions with a "T" at end like 999.99T
        /// 
        /// </summary>
        /// <param name="num">The floating point number that is suppose to be shortend</param>
        /// <param name="_decimals">The maximum amount of decimals to display (0 to 3). Trailing zero decimals are not shown</param>
        /// <returns></returns>
        public static string ShortenFriendlyNumber(float num, int _decimals = 2)
        {
            // The '.' in the format is shown as the decimal separator of the current culture
            string decimals = string.Empty;
            // Any value outside 0 to 3 falls back to two decimals, the same as the default.
            switch (_decimals)
            {
                case 0:
                    decimals = "0";
                    break;
                case 1:
                    decimals = "0.#";
                    break;
                case 2:
                    decimals = "0.##";
                    break;
                case 3:
                    decimals = "0.###";
                    break;
                default:
                    decimals = "0.##";
                    break;
            }

            // Works from the highest number to lowest
            if (num >= 1000000000000f)
            {
                float val1 = (float)(num / 1000000000000f);
                return val1.ToString(decimals) + "T";
            }
            else if (num >= 1000000000f)
            {
                float val = (float)(num / 1000000000f);
                return val.ToString(decimals) + "B";
            }
            else if (num >= 1000000f)
            {
                // With two decimals, 1234567 gives "1.23M". Trailing zeros are dropped by the #
                // digits, so 1500 gives "1.5K".
                float val = (float)(num / 1000000f);
                return val.ToString(decimals) + "M";
            }
            else if (num >= 1000f)
            {
                return (num / 1000f).ToString(decimals) + "K";
            }
            //Otherwise return the full number since its less then four digits.. 
            else
            {
                // Negative numbers match no tier and land here, so -5000 is shown in full as
                // "-5000".
                return num.ToString(decimals);
            }

        }
        #endregion
    }
}
