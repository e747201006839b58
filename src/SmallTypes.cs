using System;
using UnityEngine;

public class Pair<A, B>
{
	public A Progress;
	public B Data;

	public Pair(A progress, B data)
	{
		Progress = progress;
		Data = data;
	}
}

public class TMP<A, B>
{
	public A Count;
	public B Reward;

	public TMP(A count, B reward)
	{
		Count = count;
		Reward = reward;
	}
}

/// <summary>
/// A card in the structure select menu, shown for a building that may replace the one on a lot.
/// </summary>
public interface ICardManager
{
	void Init(BuildingState state, LotState lotState);
}

/// <summary>
/// A card in the card collection.
/// </summary>
public interface ICardManagerCard
{
	void Init(BuildingState state);
}

public interface AudioLoader
{
	IObservable<AudioClip> Load(string name);
}

[Serializable]
public class NamedClip
{
	public string name;
	public AudioClip clip;
}

public interface Playable
{
}
