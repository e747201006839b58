using UnityEngine;

public static class MenuExt
{
	/// <summary>
	/// Only None, TownUpgrades and BriefcasePopup count; every other menu is false.
	/// </summary>
	public static bool isParentMenu(this Menu menu) {
		//This should be called as bool instead of MenuType since isParentMenu is
		//opposite to Popup
		switch(menu)
		{
			case Menu.None:
			case Menu.TownUpgrades:
			case Menu.BriefcasePopup:
				return true;
			default:
				return false;
		}
	}

}
