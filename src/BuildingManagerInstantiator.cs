/*
 * Numbers each child of this object from 1 in transform order and passes that id to the child's
 * BuildingManager once injection finishes.
 */
using System.Linq;
using UnityEngine;
using Zenject;

public class BuildingManagerInstantiator : MonoBehaviour
{
    [Inject]
    private GameInstantiator instantiator;

    [PostInject]
    void Init()
    {
        GameObject[] children = gameObject.Children().ToArray();
        for (int i = 0; i < children.Count(); i ++)
        {
            InitSingle(i + 1, children[i]);
        }
    }

    void InitSingle(int id, GameObject go)
    {
        go.GetComponent<BuildingManager>().Init(id);
    }
}
