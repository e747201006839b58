/*
 * Changes the base card slider so the level text shows the platinum level, and the card is visible
 * only at platinum levels.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlatinumCardSliderManager : CardSliderManager
{
    protected override void bindLevel() 
    {
        currentLevels.Select(bl => bl.PlatinumLevel())
                     .SubscribeToText(CardLevel);
    }


    protected override void bindVisibility() 
    {
        currentLevels.Select(bl => bl.isPlatinumLevel())
                 .SubscribeToActiveUntilNull(gameObject);
    }
}
