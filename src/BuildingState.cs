/*
 * Holds one building's reactive progress and writes it to JSON.
 */
using System;
using UniRx;
using Big;
using Zenject;

[Serializable]
public class BuildingState
{
    public Building           Building;
    public IntReactiveProperty Level = new IntReactiveProperty(0);
    public BigDoubleReactiveProperty LifetimeLove = new BigDoubleReactiveProperty(0);
    public IntReactiveProperty    InfoSeen = new IntReactiveProperty(0);

    public JSONObject toJSON()
    {
        var json = new JSONObject();
        json.AddField("Building", Building.id);
        json.AddField("Level", Level.Value);

        // LifetimeLove is written as text, and it and InfoSeen are left out while they are not
        // positive; the Building id and Level are always written.
        if (LifetimeLove.Value > 0)
            json.AddField("LifetimeLove", LifetimeLove.Value.ToString());

        if (InfoSeen.Value > 0)
            json.AddField("InfoSeen", InfoSeen.Value);

        return json;
    }
}
