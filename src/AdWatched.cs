/*
 * Records how one ad showing ended, on which network and at which placement, and turns those three
 * fields into a string map keyed Placement, Network and Result, each value taken from the field's
 * ToString.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using UniRx;


public class AdWatched
{
    public AdService.V2PShowResult result;
    public AdNetwork network;
    public AdPlacement placement;
    // IronSource のパラメータが4項目まで使えるようなので慣習にしたがう
    public Dictionary<string, string> asDictionary()
    {
        var ret = new Dictionary<string, string>();
        ret.Add("Placement", placement.ToString());
        ret.Add("Network", network.ToString());
        ret.Add("Result", result.ToString());
        return ret;
    }
}
