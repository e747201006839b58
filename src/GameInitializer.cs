/*
 * Declares a class with no members besides an empty parameterless constructor.
 */
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;
using TheNextFlow.UnityPlugins;
using UniRx;

public class GameInitializer
{

	public GameInitializer()
	{

	}

}
