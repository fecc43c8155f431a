/*
 * Keeps one object alive across scene loads. On its first Awake it spawns the listed system
 * prefabs as its children. It also records whether a scene change or an application quit is under
 * way, which other code can query.
 */
using System.Collections.Generic;
using UnityEngine;

public class SystemMain : Singleton<SystemMain>
{
	[SerializeField] private AudioCue m_music;
	
	[SerializeField] private List<Component> m_systems;

	private eSharedControllerSetting m_sharedControllerSetting;

	private static bool m_deloadInProgress = false;
	private static bool m_shutdownInProgress = false;
	
	/// <summary>
	/// The deload flag stays set from here until OnLevelLoad runs for the new level;
	/// GetDeloadInProgress also reports true during shutdown.
	/// </summary>
	public static void LoadLevel(int levelid)
	{
		m_deloadInProgress = true;
		Application.LoadLevel(levelid);
	}
	
	public static void LoadLevel(string levelName)
	{
		m_deloadInProgress = true;
		Application.LoadLevel(levelName);
	}
	
	public static bool GetShutdownInProgress()
	{
		return m_shutdownInProgress;
	}
	
	public static bool GetDeloadInProgress()
	{
		return m_deloadInProgress || m_shutdownInProgress;
	}

	public static eSharedControllerSetting GetSharedControllerSetting()
	{
		return Instance.m_sharedControllerSetting;
	}

	public static void SetSharedControllerSetting(eSharedControllerSetting setting)
	{
		Instance.m_sharedControllerSetting = setting;
	}

	private void Awake ()
	{
		SetSingleton();
		
		// A second copy in a later scene destroys itself before it can spawn the systems again.
		if (Instance != null && Instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
	
		// Marks this object as persistent; the system clones are parented to it, so they persist
		// too.
		DontDestroyOnLoad( this );
	
		OnGameStart();
	
		OnLevelLoad( Application.loadedLevel );	
	}
	
	private void Start()
	{
		if(!Application.isEditor)
		{
			Screen.showCursor = false;
		}
	}
	
	private void OnLevelWasLoaded( int level )
	{
		if (Instance != null && Instance != this)
		{
			return;
		}
	
		OnLevelLoad( Application.loadedLevel );
	}
	
	private void Update ()
	{
	}
	
	private void OnApplicationQuit()
	{
		m_shutdownInProgress = true;
	}
	
	private void OnGameStart()
	{
		foreach( Component component in m_systems )
		{
			// Each clone takes the prefab's name instead of Unity's name with the clone suffix.
			Transform system = (Instantiate(component.gameObject) as GameObject).transform;
			system.name = component.name;
			system.parent = this.transform;
		}
	}
	
	private void OnLevelLoad(int levelId)
	{		
		m_deloadInProgress = false;
	}
}
