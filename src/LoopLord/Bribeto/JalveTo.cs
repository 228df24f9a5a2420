/*
 * Static helpers for NGUI objects: instantiating a prefab under a parent at its origin, setting
 * alpha 0 on the sprites, panels, labels and textures below an object and disabling its box
 * colliders, and a coroutine that eases an object toward a local position until IsNearObjects
 * accepts it.
 */
using UnityEngine;
using System.Collections;

namespace LoopLord.Bribeto
{
public class JalveTo : MonoBehaviour {

	/// <summary>
	/// プレハブを生成して親に連携付けする
	/// </summary>
	public static GameObject InstantiatePrefab( GameObject prefab, Transform parent, string name = null ) {

		GameObject ret		= ( GameObject )Instantiate( prefab );
		ret.transform.parent = parent;			// 連携付け
		// Position and scale are reset after parenting because reparenting keeps the world
		// transform.
		ret.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
		ret.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
		if ( !string.IsNullOrEmpty ( name ) ) {
			ret.name = name;
		}

		return ret;
	}

	/// <summary>
	/// 全てのコンポーネントを非表示にする
	/// </summary>
	public static void MakeMarginPanel( GameObject gObj ) {
		// GetComponentsInChildren also returns components on gObj itself.
		UISprite[] sprites = gObj.GetComponentsInChildren<UISprite>();
		UIPanel[]  panels  = gObj.GetComponentsInChildren<UIPanel>();
		UILabel[]  labels  = gObj.GetComponentsInChildren<UILabel>();
		UITexture[] textures  = gObj.GetComponentsInChildren<UITexture>();
		BoxCollider[]  colliders  = gObj.GetComponentsInChildren<BoxCollider>();
		
		for ( int i = 0; i < sprites.Length; i++ ) {
			sprites[i].alpha = 0.0f;
		}
		for ( int i = 0; i < panels.Length; i++ ) {
			panels[i].alpha = 0.0f;
		}
		for ( int i = 0; i < labels.Length; i++ ) {
			labels[i].alpha = 0.0f;
		}
		for ( int i = 0; i < textures.Length; i++ ) {
			textures[i].alpha = 0.0f;
		}
		for ( int i = 0; i < colliders.Length; i++ ) {
			colliders[i].enabled = false;
		}
	}

	/// <summary>
	/// 移動するコルーチン
	/// </summary>
	public static IEnumerator MoveActionCoroutine( GameObject gObj, Vector3 target, float moveSpeed = 3, float nearThresh = 1 ) {
		
		while ( ! IsNearObjects( gObj.transform.localPosition, target, nearThresh ) ) {

			// Each frame moves to (old * moveSpeed + target) / (moveSpeed + 1): with speed 3, x
			// 100 toward 0 goes 75, 56.25, and so on, and the loop stops within nearThresh without
			// snapping onto target.
			gObj.transform.localPosition = new Vector3(
				( gObj.transform.localPosition.x * moveSpeed + target.x ) / ( moveSpeed + 1 ),
				( gObj.transform.localPosition.y * moveSpeed + target.y ) / ( moveSpeed + 1 ),
				( gObj.transform.localPosition.z * moveSpeed + target.z ) / ( moveSpeed + 1 )
				);
			
			yield return null;
		}
	}

	public static bool IsNearObjects( Vector3 o1, Vector3 o2, float nearThresh = 1 ) {
		// Per-axis test with strict less-than, so a gap of exactly nearThresh counts as not near.
		if ( Mathf.Abs ( o1.x - o2.x ) >= nearThresh ) return false;
		if ( Mathf.Abs ( o1.y - o2.y ) >= nearThresh ) return false;
		if ( Mathf.Abs ( o1.z - o2.z ) >= nearThresh ) return false;
		
		return true;
	}


}
}
