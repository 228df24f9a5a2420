/*
 * Set activates the object and plays the named clip unless one is already playing; Update hides
 * the object once playback stops.
 */
using UnityEngine;

public class EatEndSprite : MonoBehaviour
{
	Animation anime;

	void Awake()
	{
		anime = this.gameObject.GetComponent<Animation>();
	}

	void Update()
	{
		if ( anime.isPlaying == false )
		{
			this.gameObject.SetActive( false );
		}
	}

	public void Set( string playName )
	{
		this.gameObject.SetActive( true );

		if ( anime.isPlaying == false )
		{
			anime.Play( playName );
		}
	}
}
