/*
 * Shakes this object along x or y around the local position recorded in Awake: each coroutine
 * offsets one axis by shakeValue times the sine of elapsed time every frame, and StopShake ends
 * all of them without restoring the position.
 */
using UnityEngine;
using System.Collections;

public class Shake : MonoBehaviour {

	void Awake()
	{
		pos = gameObject.transform.localPosition;
	}

	/// <summary>
	/// X方向に揺らす
	/// </summary>
	public void StartShake_X(float shakeValue, bool abateFlg, float shakeTime = 0)
	{
		StartCoroutine( Shake_X( shakeValue, abateFlg, shakeTime ) );
	}
	
	private IEnumerator Shake_X( float shakeValue, bool abateFlg, float shakeTime )
	{
		float timeSum = 0;
		while ( shakeValue > 0 )
		{
			timeSum += Time.deltaTime;
			if ( abateFlg )
				shakeValue = shakeValue * 9/10;
			
			// The sine takes elapsed seconds, so one full swing lasts about 6.3 s; with abateFlg
			// the amplitude falls by 10% each frame, 10 to 9 to 8.1.
			gameObject.transform.localPosition = new Vector3(	pos.x + shakeValue * Mathf.Sin( timeSum ),
			                                                 	pos.y,
			                                               		pos.z);
			
			// shakeTime 0 means no time limit; without abateFlg the loop then runs until
			// StopShake.
			if ( shakeTime <= timeSum && shakeTime != 0 )
				yield break;
			
			yield return false;
		}
		
		yield return true;
	}
	
	public void StartShake_Y( float shakeValue, bool abateFlg, float shakeTime = 0 )
	{
		StartCoroutine( Shake_Y( shakeValue, abateFlg, shakeTime ) );
	}
	
	private IEnumerator Shake_Y( float shakeValue, bool abateFlg, float shakeTime )
	{
		float timeSum = 0;
		while ( shakeValue > 0 )
		{
			timeSum += Time.deltaTime;
			if ( abateFlg )
				shakeValue = shakeValue * 9/10;
			
			gameObject.transform.localPosition = new Vector3(	pos.x,
			                                                 	pos.y + shakeValue * Mathf.Sin( timeSum ),
			                                               		pos.z );
			
			if ( shakeTime <= timeSum && shakeTime != 0 )
				yield break;
			
			yield return false;
		}
		
		yield return true;
	}
	
	public void StopShake()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// 内部処理
	/// </summary>
	Vector3 pos;
}
