/*
 * Serializable record of one building spot: its id, category and default building.
 */
using System;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[Serializable]
public class BuildingSpot
{
    public int id;
    public BuildingCategory category;
    public string defaultBuilding;
}
