// Stand-in for the ArabicSupport text reshaper: identity, since the bundled texts ship no Arabic column.
namespace ArabicSupport
{
	public class ArabicFixer
	{
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers) => str;
	}
}
