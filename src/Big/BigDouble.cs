using System;
using System.Globalization;

namespace Big
{
    /// <summary>
    /// A number numerator * 10^exponent that reaches far beyond double. A non-zero value keeps its
    /// numerator in [1, 10) (negative: (-10, -1]) and zero is 0 * 10^0, so equal values have equal
    /// fields. Values with small exponents are computed as plain doubles, so whole numbers stay
    /// exact (113 - 1 == 112) as they would in double.
    /// </summary>
    public struct BigDouble : IEquatable<BigDouble>, IComparable<BigDouble>
    {
        public static readonly BigDouble ZERO = new BigDouble(0);
        public static readonly BigDouble zero = ZERO;

        public readonly double numerator;
        public readonly long exponent;

        public BigDouble(double value) : this(value, 0) { }

        private BigDouble(double n, long e)
        {
            // Infinity and NaN (a division by zero) are kept as they come, like double does.
            if (n == 0 || double.IsNaN(n) || double.IsInfinity(n))
            {
                numerator = n == 0 ? 0 : n;
                exponent = 0;
                return;
            }
            long shift = (long)Math.Floor(Math.Log10(Math.Abs(n)));
            n = shift > 0 ? n / Math.Pow(10, shift) : n * Math.Pow(10, -shift);
            if (Math.Abs(n) >= 10) { n /= 10; shift++; }
            else if (Math.Abs(n) < 1) { n *= 10; shift--; }
            numerator = n;
            exponent = e + shift;
        }

        public static BigDouble create(double numerator, long exponent) => new BigDouble(numerator, exponent);

        public static implicit operator BigDouble(double value) => new BigDouble(value);

        /// <summary>
        /// Both exponents are small enough that the operation can't leave double's range.
        /// </summary>
        private static bool small(BigDouble a, BigDouble b) => Math.Abs(a.exponent) < 100 && Math.Abs(b.exponent) < 100;

        public static BigDouble operator -(BigDouble a) => new BigDouble(-a.numerator, a.exponent);

        public static BigDouble operator +(BigDouble a, BigDouble b)
        {
            if (small(a, b))
                return a.toDouble() + b.toDouble();
            if (a.numerator == 0)
                return b;
            if (a.exponent < b.exponent)
                return b + a;
            // Beyond 20 places the smaller term is below double's precision.
            long diff = a.exponent - b.exponent;
            return diff > 20 ? a : create(a.numerator + b.numerator / Math.Pow(10, diff), a.exponent);
        }

        public static BigDouble operator -(BigDouble a, BigDouble b) => a + -b;

        public static BigDouble operator *(BigDouble a, BigDouble b) =>
            small(a, b) ? a.toDouble() * b.toDouble() : create(a.numerator * b.numerator, a.exponent + b.exponent);

        public static BigDouble operator /(BigDouble a, BigDouble b) =>
            small(a, b) ? a.toDouble() / b.toDouble() : create(a.numerator / b.numerator, a.exponent - b.exponent);

        public int CompareTo(BigDouble other)
        {
            int sign = numerator.CompareTo(0d), otherSign = other.numerator.CompareTo(0d);
            if (sign != otherSign)
                return sign.CompareTo(otherSign);
            if (exponent == other.exponent)
                return numerator.CompareTo(other.numerator);
            return sign * exponent.CompareTo(other.exponent);
        }

        public static bool operator <(BigDouble a, BigDouble b) => a.CompareTo(b) < 0;
        public static bool operator >(BigDouble a, BigDouble b) => a.CompareTo(b) > 0;
        public static bool operator <=(BigDouble a, BigDouble b) => a.CompareTo(b) <= 0;
        public static bool operator >=(BigDouble a, BigDouble b) => a.CompareTo(b) >= 0;
        public static bool operator ==(BigDouble a, BigDouble b) => a.Equals(b);
        public static bool operator !=(BigDouble a, BigDouble b) => !a.Equals(b);

        public bool Equals(BigDouble other) => numerator.Equals(other.numerator) && exponent == other.exponent;
        public override bool Equals(object obj) => obj is BigDouble && Equals((BigDouble)obj);
        public override int GetHashCode() => numerator.GetHashCode() ^ exponent.GetHashCode();

        public static BigDouble Max(BigDouble a, BigDouble b) => a >= b ? a : b;
        public static BigDouble Min(BigDouble a, BigDouble b) => a <= b ? a : b;

        public static BigDouble Pow(BigDouble x, double power)
        {
            double d = Math.Pow(x.toDouble(), power);
            if (!double.IsInfinity(d) && (d != 0 || x.numerator == 0))
                return d;
            // 10^(power * log10 x), split into a whole exponent and the numerator.
            double log = power * (Math.Log10(x.numerator) + x.exponent);
            double whole = Math.Floor(log);
            return create(Math.Pow(10, log - whole), (long)whole);
        }

        /// <summary>
        /// Floors the numerator to the given number of decimals, so that BigString, which shows
        /// them rounded, never shows more than the value: 1239 floored to 2 is 1230, "1.23K".
        /// </summary>
        public BigDouble Floor(int decimals)
        {
            if (double.IsNaN(numerator) || double.IsInfinity(numerator))
                return this;
            // decimal keeps the numerator's short form, so 1.15 does not floor to 1.14.
            decimal scale = (decimal)Math.Pow(10, decimals);
            return create((double)(Math.Floor((decimal)numerator * scale) / scale), exponent);
        }

        /// <summary>
        /// Rounds to a whole number when the value is below 10^maxExponent (by default below 1000,
        /// the values that BigString shows without a suffix); larger values are left as they are.
        /// </summary>
        public BigDouble RoundSmall(int maxExponent = 3) =>
            exponent < maxExponent ? Math.Round(toDouble(), MidpointRounding.AwayFromZero) : this;

        public int ToInt() => (int)toDouble();

        public float ToFloat() => (float)toDouble();

        /// <summary>
        /// Goes through the numerator's shortest decimal form, so that 113 comes back as 113 and
        /// not as 112.99999999999999 (1.13 * 100). Out of double's range it gives infinity or 0.
        /// </summary>
        private double toDouble() => double.IsNaN(numerator) || double.IsInfinity(numerator) ? numerator :
            double.Parse(numerator.ToString("R", CultureInfo.InvariantCulture) + "E" + exponent, CultureInfo.InvariantCulture);

        /// <summary>
        /// The form the saves store, e.g. "1.13E2"; Parse reads it back to the same value.
        /// </summary>
        public override string ToString() => numerator.ToString("R", CultureInfo.InvariantCulture) + "E" + exponent;

        /// <summary>
        /// The display form with its suffix, e.g. "1.23K".
        /// </summary>
        public string ToString(int precision) => BigString.ToString(this, precision);

        /// <summary>
        /// Reads ToString's form and plain numbers such as "250000", "1.5e20" or "1e1000".
        /// </summary>
        public static BigDouble Parse(string s)
        {
            int e = s.IndexOfAny(new[] { 'E', 'e' });
            if (e < 0)
                return double.Parse(s, CultureInfo.InvariantCulture);
            return create(double.Parse(s.Substring(0, e), CultureInfo.InvariantCulture), long.Parse(s.Substring(e + 1), CultureInfo.InvariantCulture));
        }
    }
}
