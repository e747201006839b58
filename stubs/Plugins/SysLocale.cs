// Stand-in for the SysLocale plug-in: the OS locale is this machine's current culture name (e.g. "en-US").
using System.Globalization;

namespace SysLocalePlugin
{
	public class SysLocale
	{
		public static string getSystemLocale() => CultureInfo.CurrentCulture.Name;
	}
}
