/*
 * Clones prefabs and runs Zenject injection on each clone. A prefab can be loaded from Resources
 * by name or passed in directly. The position and rotation overloads chain down to the
 * single-prototype overload, so a clone is injected before it is placed or rotated.
 */
using UnityEngine;
using Zenject;

public class GameInstantiator {
  [Inject] DiContainer Container;

  /// <summary>
  /// Fails loudly when the resource is missing or is not a GameObject, rather than returning null
  /// to the caller.
  /// </summary>
  GameObject load(string name) {
    var go = Resources.Load(name) as GameObject;
    if (go == null) throw new System.SystemException("Trying to instantiate: " + name + ", but it was not found.");
    return go;
  }

  public GameObject Instantiate(string name) {
    return Instantiate(load(name));
  }
  
  public GameObject Instantiate(string name, Vector3 position, Quaternion rotation) {
    return Instantiate(load(name), position, rotation);
  }
  
  public GameObject Instantiate(GameObject prototype, Vector3 position, Quaternion rotation) {
    var go = Instantiate(prototype, position);
    go.transform.rotation = rotation;
    return go;
  }
  
  public GameObject Instantiate(GameObject prototype, Vector3 position) {
    var go = Instantiate(prototype);
    go.transform.position = position;
    return go;
  }
  
  public GameObject Instantiate(GameObject prototype) {
    var go = Object.Instantiate(prototype);
    // Children are injected too, so components anywhere in the clone get their injected members.
    Container.InjectGameObject(go, /*injectChildren:*/true, /*useAllConstructors:*/true);
    return go;
  }
}
