/*
 * Creates BaseData from the save system, calling the Android save lookup before loading.
 */
using UnityEngine;
using Zenject;

public class BaseDataFactory : IFactory<BaseData>
{
    [Inject]
    private SaveLoad saveLoad;

    public BaseData Create()
    {
        saveLoad.tryToLocateAndroidSaveGame();
        return saveLoad.Load();
    }
}
