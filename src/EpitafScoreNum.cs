/*
 * Pops up a number label for DEAD_TIME, 1.5 seconds, then hides it. The countdown only runs while
 * not paused, and the component stays disabled until Show.
 */
using UnityEngine;

public class EpitafScoreNum : MonoBehaviour, DralaVanPaz.IPauseable,IUnityEvent
{
	const float DEAD_TIME = 1.5f;

	private float	deadTime;
    private bool    isPause = false;

	[SerializeField]
	private UILabel  numLabel;

	public bool IsRemoveEvent()
	{
		// Unity's overloaded equality makes this true once the object has been destroyed.
		return (this == null);
	}

	public void OnPauseIn()
	{
		isPause = true;
	}

	public void OnPauseOut()
	{
		isPause = false;
	}

	public bool isEnable{
		get {
			return (deadTime>0);
		}
	}
	
	void Awake(){
		this.enabled=false;
	}

	void Update()
	{
		if( deadTime > 0 && this.isPause == false )
		{
			deadTime -= Time.deltaTime;

			if ( deadTime <= 0 )
			{
				numLabel.gameObject.SetActive( false );
				this.enabled=false;
			}
		}
	}

	public void Show( int num, Vector3 pos, Transform parent )
	{
		this.enabled=true;
		numLabel.gameObject.SetActive( true );

		deadTime = DEAD_TIME;

		numLabel.text = string.Format( "{0:#,0}", num );

		base.transform.parent = parent;
		// Raised 60 units above pos in the parent's local space.
		base.transform.localPosition = new Vector3( pos.x, pos.y+60, pos.z );
		base.transform.localScale = Vector3.one;
	}
}
