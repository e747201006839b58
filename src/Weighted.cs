using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class WeightedObject<T>
{
	public double weight;
	public T value;
}

/// <summary>
/// One list of weights per level. The level starts at 0 and moves on by one with every ad
/// watched; past the last list the last one stays in use.
/// </summary>
public class WeightState<T>
{
	public List<WeightedObject<T>>[] weights;
	public ReactiveProperty<int> currentIndex = new ReactiveProperty<int>(0);

	public List<WeightedObject<T>> CurrentWeights() => weights[Math.Min(currentIndex.Value, weights.Length - 1)];

	public void AdWatched() => currentIndex.Value++;
}

public static class WeightedExt
{
	/// <summary>
	/// A random pick where each value's chance is its share of the total weight. Values weighing 0
	/// or less are never picked; with nothing to pick it gives default(T).
	/// </summary>
	public static T AllotObject<T>(this IEnumerable<WeightedObject<T>> weighted)
	{
		var candidates = weighted.Where(w => w.weight > 0).ToList();
		return candidates.Count == 0 ? default(T) : candidates[allotIndex(candidates)].value;
	}

	/// <summary>
	/// Every value weighing more than 0 in a random order, drawn one by one by weight without
	/// putting back, so heavier values tend to come first.
	/// </summary>
	public static List<T> AllotQueue<T>(this IEnumerable<WeightedObject<T>> weighted)
	{
		var left = weighted.Where(w => w.weight > 0).ToList();
		var queue = new List<T>();
		while (left.Count > 0)
		{
			var i = allotIndex(left);
			queue.Add(left[i].value);
			left.RemoveAt(i);
		}
		return queue;
	}

	static int allotIndex<T>(List<WeightedObject<T>> candidates)
	{
		var roll = UnityEngine.Random.value * candidates.Sum(w => w.weight);
		for (int i = 0; i < candidates.Count; i++)
		{
			roll -= candidates[i].weight;
			if (roll < 0) return i;
		}
		return candidates.Count - 1;
	}
}
