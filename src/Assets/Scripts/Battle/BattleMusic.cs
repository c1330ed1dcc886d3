/*
 * Plays battle music from one theme picked at random at Start. It plays the intro, then keeps
 * playing randomly chosen loop clips from that theme, each started when the previous clip stops.
 * Stop sets a flag that ends the chain and fades the volume out over about a second. Volume
 * changes arrive by PubSub and go to the mixer's "MusicVol" parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using Random = UnityEngine.Random;

[Serializable]
public class BattleTheme
{
	public AudioClip 	 intro;
	public AudioClip [] loops;
}

public class BattleMusic : EventReceiverBehaviour
{
	public AudioMixer	mixer;
	public BattleTheme []
						themes;

	private int 		themeNo = 0;

	private AudioSource audio;
	private AudioClip	currentClip;
	private bool		stopped;

	public static BattleMusic Instance;

	void Start()
	{
		audio = GetComponent< AudioSource >();

		//If the MusicMixer singleton is around, get in before it goes carousing
		if ( MusicMixer.Instance != null )
		{
			// The other music source is stopped. Otherwise the mixer volume is set from the saved
			// config.
			MusicMixer.Instance.Stop();
		}
		else
		{
			mixer.SetFloat( "MusicVol", Manager< GlobalData >.Instance.Config.MusicVol );
		}

		// The integer Random.Range excludes its upper bound, giving 0 to Length-1.
		themeNo = Random.Range( 0, themes.Length );

		Debug.Log("Theme is "+themeNo);

		//Set initial theme
		currentClip = themes[ themeNo ].intro;
		StartCoroutine( _NextTrack( currentClip) );

		//Subscribe to changes in volume
		Manager<PubSub>.Instance.Subscribe( GameEvent.OnMusicVolumeChanged, this );

		//Enable access to current battle music from anywhere
		Instance = this;
	}

	void OnDestroy()
	{
		if ( Manager< PubSub >.Exists )
		{
			Manager< PubSub >.Instance.Unsubscribe( this );
		}
	}

	public void Stop()
	{
		StartCoroutine( _Stop() );
	}

	public override void OnMusicVolumeChanged( float newVol )
	{
		mixer.SetFloat( "MusicVol", newVol );
	}

	IEnumerator _NextTrack( AudioClip clip )
	{
		currentClip	= clip;
		audio.clip 	= currentClip;
		audio.loop 	= false;
		audio.volume= 1f;
		audio.Play();

		Debug.Log ("playing track "+clip.name);

		do
		{
			yield return new WaitForEndOfFrame();
		}
		while ( audio.isPlaying && !stopped );

		Debug.Log("BattleMusic :: finished!");

		//Play a random battle track on complete
		if ( !stopped )
		{
			// A new random loop is chosen after each clip, so the same clip can repeat.
			AudioClip nextClip = themes[ themeNo ].loops[ Random.Range( 0, themes[ themeNo ].loops.Length ) ];
			StartCoroutine (_NextTrack( nextClip ) );
		}

	}

	IEnumerator _Stop()
	{
		Debug.Log("battle music is stopping");
		stopped = true;
		float v 		= 1f;
		// 1/20 = 0.05 per step. Twenty steps of 0.05 s take about one second; the last volume set
		// is 0.05 before Stop.
		float deltaV 	= v/20;

		for ( int i = 0; i < 20; i++ )
		{
			audio.volume 	= v;
			v 				-= deltaV;
			yield return new WaitForSeconds( 0.05f );
		}

		audio.Stop ();
	}
}
