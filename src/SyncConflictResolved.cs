/*
 * Holds the outcome of resolving a local-versus-cloud save conflict, and flattens it into string
 * pairs through asDictionary.
 */
using System.Collections.Generic;



public class SyncConflictResolved {
public SyncSource loadedFrom;
public int localLevel;
public int cloudLevel;
public bool localMatchesCloud;
public bool justConnected;

public SyncConflictResolved(SyncSource loadedFrom, int localLevel, int cloudLevel, bool localMatchesCloud, bool justConnected) {
this.loadedFrom =loadedFrom;
this.localLevel = localLevel;
this.cloudLevel = cloudLevel;
this.localMatchesCloud = localMatchesCloud;
this.justConnected = justConnected;
}

/// <summary>
/// Each field becomes a string under a fixed key. Booleans render as True or False, and loadedFrom
/// renders as its enum name.
/// </summary>
public Dictionary<string, string> asDictionary(){
var eventValues = new Dictionary<string, string>();
eventValues.Add("LoadedFrom", loadedFrom.ToString());
eventValues.Add("LocalLevel", localLevel.ToString());
eventValues.Add("CloudLevel", cloudLevel.ToString());
eventValues.Add("LocalMatchesCloud", localMatchesCloud.ToString());
eventValues.Add("JustConnected", justConnected.ToString());
return eventValues;
}

}
