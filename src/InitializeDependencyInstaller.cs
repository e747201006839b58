/*
 * Registers the root GameObject and the game-wide services in the Zenject container. Most of them
 * are singletons via the base helpers, while GameSettings and BaseData are built by factories.
 */
using UnityEngine;
using Zenject;

public class InitializeDependencyInstaller : AbstractDependencyInstaller {

	public override void InstallBindings ()
	{
		Container.Bind<GameObject>("Root").ToInstance (gameObject);
		Container.Bind<GameInstantiator> ().ToSingle ();
		bindEncryptor();
		// The factory injects StringCache into itself, so StringCache must stay bound here as
		// well.
		Container.Bind<GameSettings> ().ToSingleFactory<GameSettingsFactory> ();
		bindSingle<TimeService> ();
		bindSingle<LocalizationService> ();
		bindSingle<CloudInit> ();
		bindSingle<BaseDataConverterImpl> ();
		bindSingle<SaveLoad> ();
		bindSingle<StringCache> ();
		bindSingle<ConfigLoader> ();
		Container.Bind<BaseData>().ToSingleFactory<BaseDataFactory>();
		bindSingle<OmniataChannels>();
		bindAudio ();
		bindSingle<GameInitializer> ();
		bindSingle<CloudSaveManager> ();
	}
}
