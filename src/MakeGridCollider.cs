/*
 * Sizes this object's BoxCollider to cover the children of its UIGrid, on demand when
 * makeColliderNow is ticked, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MakeGridCollider : MonoBehaviour
{
	public bool makeColliderNow = false;
	BoxCollider boxCollider;
	UIGrid grid;

	void Start ()
	{
		boxCollider = GetComponent<BoxCollider>();
		grid		= GetComponent<UIGrid>();
	}

	void Update ()
	{
		if ( makeColliderNow )
		{
			// Reset first so the rebuild runs once per tick.
			makeColliderNow = false;
			makeCollider();
		}
	}

	public void makeCollider()
	{
		BoxCollider boxCollider = ( this.boxCollider == null ) ? GetComponent<BoxCollider>() : this.boxCollider;
		UIGrid grid				= ( this.grid == null ) ? GetComponent<UIGrid>() : this.grid;

		if ( grid == null ) return;	// gridないなら意味無し
		if ( boxCollider == null )
		{
			boxCollider = gameObject.AddComponent<BoxCollider>();
			boxCollider.size = new Vector3( 100, boxCollider.size.y, boxCollider.size.z );
		}
		boxCollider.size = new Vector3(
			boxCollider.size.x,
			grid.cellHeight * grid.transform.childCount,
			boxCollider.size.z
		);
		// Example: cellHeight 40 with 5 children gives height 200 and center -80, spanning y 20 to
		// -180, so the first cell is centred on the origin and the rest extend downward.
		boxCollider.center = new Vector3(
			boxCollider.center.x,
			-( boxCollider.size.y / 2.0f ) + ( grid.cellHeight / 2.0f ),
			boxCollider.center.z
		);
	}
}
