/*
 * Formats a BigDouble for display as a short number plus a suffix for its power of a thousand.
 * Exponents below maxExponent take a suffix from the names table, and larger ones get a letter
 * code from doubleLetterCurrency.
 */
using System;
using System.Text;
using Big;

namespace Big
{
    public class BigString
    {
        /// <summary>
        /// Index n is the suffix for exponent 3n, so the 31 entries cover exponents 0 to 90.
        /// </summary>
        public static readonly string[] names = new [] {
            string.Empty,
            "K",
            "M",
            "B",
            "T",
            "aa",
            "bb",
            "cc",
            "dd",
            "ee",
            "ff",
            "gg",
            "hh",
            "ii",
            "jj",
            "kk",
            "ll",
            "mm",
            "nn",
            "oo",
            "pp",
            "qq",
            "rr",
            "ss",
            "tt",
            "uu",
            "vv",
            "ww",
            "xx",
            "yy",
            "zz"
        };

        private static readonly int[] multiplier_exponents = new int[] {1, 10, 100};
        private static readonly int maxExponent;

        static BigString()
        {
            // 31 names times 3 gives 93, the first exponent with no entry in the table.
            maxExponent = names.Length * 3;
        }

        public static string ToString(BigDouble d, int precision = 2)
        {
            if (d == BigDouble.ZERO)
                return "0";
            if (d.exponent < 0)
                return "0.0";
            // Example: numerator 1.2345 with exponent 4 gives modulator 1, roundedExponent 3 and
            // format F1, so 12.345 rounds to 12.3 and prints as 12.3K.
            int modulator = (int)d.exponent % 3;
            long roundedExponent = d.exponent - modulator;
            string modulatedRounding = d.exponent >= 3 ? "F" + (precision - modulator) : string.Empty;
            string numberString = Math.Round(d.numerator * multiplier_exponents[modulator], precision - modulator).ToString(modulatedRounding);
            if (roundedExponent == 0)
                return numberString;
			string name = roundedExponent >= maxExponent ? doubleLetterCurrency(roundedExponent) : names[roundedExponent /3];
            return numberString + name;
        }

        /// <summary>
        /// Exponent 93 gives "Aa" and 96 gives "Ab": each step of 3 advances the trailing lowercase
        /// letter, and every 26 steps the uppercase letter before it advances, so 171 gives "Ba".
        /// </summary>
        public static string doubleLetterCurrency(long exp){
            long left = (exp - maxExponent) / 3;
            StringBuilder res = new StringBuilder();
            char current = 'a';
            for(;;){
                var c = (char) 
                    ((int)current + left % 26);
                res.Insert(0,c);
                if(res.Length >= 2 && left < 26){
                    break;
                }
                left/=26;
                // From the third letter on, subtracting one keeps the leading letters counting
                // from A with no zero digit, so the code after "Zz" is "AAa".
                if(res.Length >= 2)
                    left--;
                current = 'A';
            }
            return res.ToString();
        }
    }
}
