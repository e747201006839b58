/*
 * Maps a structure level to display levels. Levels above MAX_VISUAL_BUILDING_LEVEL count as
 * platinum, and the visual level stops at that maximum.
 */
using System.Linq;
using UnityEngine;

public static class BluePrintLevelExt {

  public static bool isPlatinumLevel(this BlueprintLevel bpl) {
    return bpl.StructureLevel > GameSettings.MAX_VISUAL_BUILDING_LEVEL;
  }

  public static int PlatinumLevel(this BlueprintLevel bpl) {
    if (bpl.isPlatinumLevel()) {
      return bpl.StructureLevel - GameSettings.MAX_VISUAL_BUILDING_LEVEL;
    } else {
      return 0;
    }
  }

  /// <summary>
  /// If the maximum is 10, level 12 gives PlatinumLevel 2 and visual levels 10/10. Level 0 gives 1
  /// now and 0 previous.
  /// </summary>
  public static int CurrentVisualLevel(this BlueprintLevel bpl) {
    if (bpl.isPlatinumLevel()) {
      return GameSettings.MAX_VISUAL_BUILDING_LEVEL;
    } else {
      return System.Math.Max(bpl.StructureLevel, 1);
    }
  }

  public static int PreviousVisualLevel(this BlueprintLevel bpl) {
    if (bpl.isPlatinumLevel()) {
      return GameSettings.MAX_VISUAL_BUILDING_LEVEL;
    } else {
      return System.Math.Max(0, bpl.StructureLevel - 1);
    }
  }
}
