/*
 * Plays a one-shot chip pickup effect. The object stays inactive until Show picks the Normal or
 * Small clip, plays it and reparents the object at the given position.
 */
using UnityEngine;
using System;

public class ChipGet : MonoBehaviour
{
	public enum ePlayMode
	{
		Normal,
		Small,
	}

	void Awake()
	{
		this.gameObject.SetActive( false );
	}

	public void Show( Vector3 pos, Transform parent, ePlayMode mode )
	{
		this.gameObject.SetActive( true );

		var anim = this.animation;

		switch ( mode )
		{
		case ePlayMode.Normal	: anim.clip = anim[ "ChipGet" ].clip; break;
		case ePlayMode.Small	: anim.clip = anim[ "ChipGetSmall" ].clip; break;
		default: throw new InvalidOperationException( "Unexpected value mode = " + mode );
		}

		anim.Play();

		// The object is removed half a second after the clip ends, so a 1.2 s clip is destroyed
		// 1.7 s after Show.
		GameObject.Destroy( this.gameObject, anim.clip.length + 0.5f );

		base.transform.parent = parent;
		base.transform.position = pos;
		base.transform.localScale = Vector3.one;
	}
}
