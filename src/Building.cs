/*
 * Serializable data for a building, and one row of the blueprint level table.
 */
using System;

[Serializable]
public class Building
{
    public string           id;
    public BuildingCategory category;
    public int              economyID;
    public BuildingRarity   Rarity;

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws for a name that is not in BuildingCategory.
    /// </summary>
    public static BuildingCategory toBuildingCategory(string raw) => (BuildingCategory) Enum.Parse(typeof(BuildingCategory), raw);
}

public class BlueprintLevel
{
    public int   StructureLevel;
    public int   BlueprintRequirement;
    public float ProfitMultiplier;
}
