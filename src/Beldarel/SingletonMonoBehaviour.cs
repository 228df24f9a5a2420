/*
 * Gives a component type one shared instance, found by FindObjectOfType on first access and
 * cached; Awake destroys any other copy of the component.
 */
using UnityEngine;

namespace Beldarel
{
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {

	private static T instance;

	public static bool isInstance { get { return Instance != null; } }

	public static T Instance {
		get {
			if ( instance == null ) {
				instance = ( T )FindObjectOfType( typeof( T ) );
			}
			return instance;
		}
	}

	protected void Awake() {
		CheckInstance();
	}

	// 既に別のインスタンスがあれば自身を破棄する
	protected bool CheckInstance() {
		if ( this == Instance ) {
			return true;
		}
		// Only the component is destroyed, not its GameObject.
		Destroy( this );
		return false;
	}
}
}
