/*
 * Holds a message with its delay, and an endless price ladder for repeated upgrades that pairs
 * each price with a booster.
 */
using System.Collections;
using System.Collections.Generic;
using Big;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Message
{
    public System.TimeSpan delay;
    public string text;

    public Message(System.TimeSpan delay, string text)
    {
        this.delay = delay;
        this.text = text;
    }
}

public class CycledUpgrade {

	public BigDouble initialCost;
	public float masterMultiplier;
	public float[] multipliers;
	public Booster[] boosters;

	/// <summary>
	/// The sequence never ends, so callers must bound it, for example with TakeWhile. With
	/// initialCost 100, masterMultiplier 2 and multipliers [1.5, 3], the prices run 100, 300, 900,
	/// 1350.
	/// </summary>
	public IEnumerable<UpgradeItem> upgradeItems()
	{
		var ms = multipliers.InfiniteCycle().GetEnumerator();
		var bs = boosters.InfiniteCycle().GetEnumerator();


		// The first item takes the first booster but no multiplier, so the first entry of
		// multipliers is first applied to the second item.
		bs.MoveNext();


		yield return new UpgradeItem() { 
			booster = bs.Current, 
			price = initialCost, 
		};


		// masterMultiplier is applied only once, before the loop, and then compounds into every
		// later price.
		var currentPrice = initialCost * masterMultiplier;

		while(true)
		{
			ms.MoveNext();
			bs.MoveNext();

			currentPrice *= ms.Current;
			
			yield return new UpgradeItem()
            {
                booster = bs.Current, 
                price = currentPrice
            };

		}
	
	}
}
