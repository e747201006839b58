/*
 * Tests BigDouble, a numerator times a power of ten: arithmetic past double's range, normalised
 * form and order, parsing its own ToString text, flooring, and the money text BigString makes from
 * a floored value.
 */
using System.Linq;
using Big;
using Xunit;

public class BigDoubleTests
{
    /// <summary>
    /// Shorthand for numerator × 10^exponent; create normalises, so big(0.05, 3) is stored as 5 ×
    /// 10^1.
    /// </summary>
    static BigDouble big(double numerator, long exponent) => BigDouble.create(numerator, exponent);

    [Fact]
    public void ArithmeticIsExactForWholeNumbersAndReachesBeyondDouble()
    {
        // Small values behave as double: 1.13 * 100 must not become 112.99999999999999.
        Assert.Equal((BigDouble)112, (BigDouble)113 - 1);
        Assert.Equal((BigDouble)339, (BigDouble)113 * 3);
        // Far beyond double, across exponents.
        Assert.Equal(big(1.5, 1000), big(1, 1000) + big(5, 999));
        // At exponent 1000 an added 1 lies far below the numerator's precision, so the sum equals
        // the larger value.
        Assert.Equal(big(1, 1000), big(1, 1000) + 1);
        Assert.Equal(BigDouble.ZERO, big(1, 1000) - big(1, 1000));
        Assert.Equal(big(6, 500), big(2, 200) * big(3, 300));
        Assert.Equal(big(3, 200), big(6, 300) / big(2, 100));
        Assert.Equal(big(1, 400), BigDouble.Pow(10, 400));
        Assert.Equal((BigDouble)1024, BigDouble.Pow(2, 10L));
    }

    [Fact]
    public void ValuesAreNormalisedAndOrdered()
    {
        var v = new BigDouble(12345);
        // The normalised form keeps one digit before the point: 12345 becomes 1.2345 × 10^4, and
        // the sign stays on the numerator, as -250 gives -2.5 × 10^2.
        Assert.Equal((1.2345, 4L), (v.numerator, v.exponent));
        v = big(0.05, 3);
        Assert.Equal((5d, 1L), (v.numerator, v.exponent));
        v = -250;
        Assert.Equal((-2.5, 2L), (v.numerator, v.exponent));
        Assert.Equal(BigDouble.ZERO, default(BigDouble));
        Assert.Equal(BigDouble.ZERO, big(0, 7));
        Assert.True(big(1.5, 3) == 1500 && big(1.5, 3).GetHashCode() == ((BigDouble)1500).GetHashCode());

        BigDouble[] ordered = { -big(1, 1000), -5, 0, 1e-5, 1, 1e300, big(1, 400), big(2, 400) };
        Assert.Equal(ordered, Enumerable.Reverse(ordered).OrderBy(b => b));
        for (int i = 1; i < ordered.Length; i++)
            Assert.True(ordered[i - 1] < ordered[i] && ordered[i] > ordered[i - 1] && ordered[i - 1] <= ordered[i] && ordered[i - 1] != ordered[i]);
    }

    [Fact]
    public void ParseReadsToStringBackAndPlainNumbers()
    {
        foreach (var v in new[] { BigDouble.ZERO, 1 / 3.0, big(1.2345678901234567, 12345), big(9.99, -7) })
            Assert.Equal(v, BigDouble.Parse(v.ToString()));
        // ToString writes the normalised numerator, then E and an unsigned exponent; Parse also
        // reads plain numbers and signed exponents.
        Assert.Equal("1.13E2", ((BigDouble)113).ToString());
        Assert.Equal((BigDouble)250000, BigDouble.Parse("250000"));
        Assert.Equal(big(1, 1000), BigDouble.Parse("1E+1000"));
    }

    [Fact]
    public void FloorAndRoundSmall()
    {
        // Floor(2) keeps two digits after the leading one: 1.239 × 10^3 floors to 1.23 × 10^3,
        // while 1150 already has that form.
        Assert.Equal((BigDouble)1230, ((BigDouble)1239).Floor(2));
        Assert.Equal((BigDouble)1150, ((BigDouble)1150).Floor(2));
        Assert.Equal((BigDouble)15, ((BigDouble)14.5).RoundSmall());
        Assert.Equal((BigDouble)1234.5, ((BigDouble)1234.5).RoundSmall());
    }

    /// <summary>
    /// As the HUD shows money: floored to two places, then formatted.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "0")]
    [InlineData(5.678, 0, "5.67")]
    [InlineData(1.239, 3, "1.23K")]
    [InlineData(1.2345, 4, "12.3K")]
    [InlineData(9.999, 5, "999K")]
    [InlineData(1, 90, "1.00zz")]
    [InlineData(1, 93, "1.00Aa")]
    [InlineData(1, 2118, "1.00Zz")]
    [InlineData(1, 2121, "1.00AAa")]
    public void BigStringFormatsFlooredValues(double numerator, long exponent, string expected)
    {
        // The rows check flooring, not rounding: 5.678 gives 5.67 and 1.2345 × 10^4 floors to 1.23
        // × 10^4, shown as 12.3K, three significant digits either way.
        Assert.Equal(expected, BigString.ToString(big(numerator, exponent).Floor(2)));
    }
}
