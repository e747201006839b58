/*
 * Derives reactive values from the player's state for one building id: a visual level mapped
 * through blueprint levels, and an unseen-info flag. Opening the popup records that level as seen.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class ZaltatiaRunner {
	public const string BUILDING_ID = "Bsns_Zaltatia_";

    [Inject] private PlayerData playerData;
    [Inject] private BlueprintLevels blueprintLevels;

    public ReadOnlyReactiveProperty<bool> UnseenInfoAvailable;
    public ReadOnlyReactiveProperty<int> VisualLevel;

    public BuildingState ZaltatiaInfo;

    [PostInject] void Init() {
        ZaltatiaInfo = playerData.BuildingStates.Find(bs => bs.Building.id == BUILDING_ID);
        VisualLevel = ZaltatiaInfo.Level.Select(l => blueprintLevels.CurrentLevel(l).StructureLevel).ToReadOnlyReactiveProperty();
        // Example: InfoSeen 1 and VisualLevel 2 gives true until PopupOpened sets InfoSeen to 2.
        UnseenInfoAvailable = ZaltatiaInfo.InfoSeen.CombineLatest(VisualLevel, (seen, level) => seen < level).ToReadOnlyReactiveProperty();
    }

	public void PopupOpened() => ZaltatiaInfo.InfoSeen.Value = VisualLevel.Value;
}
