/*
 * Zenject binding helpers for installers to call from InstallBindings. bindAudio binds whatever
 * the Loader field holds.
 */
using UnityEngine;
using Zenject;

public abstract class AbstractDependencyInstaller : MonoInstaller {
	
	protected void bindSingle<S>() where S : class
	{
		Container.Bind<S> ().ToSingle ();
		// Also lets S be injected through its interfaces.
		Container.BindAllInterfacesToSingle<S> ();
	}

	protected void bindAudio()
	{
		Container.Bind<AudioLoader>().ToInstance (Loader);
		bindSingle<AudioService> ();
	}
	
	public DefaultAudioLoader Loader;
	
	protected 	void bindEncryptor()
	{
		bindSingle <EncryptorImpl> ();
	}

}
