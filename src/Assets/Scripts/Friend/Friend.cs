/*
 * Fills a friend list screen on Awake. It clears the grid's existing children and adds 20 panels
 * named 0 to 19. It then adds one add panel, which it explicitly activates, and a margin panel
 * before repositioning the grid. The screen fades in on every enable and fades out before
 * returning to the title from ButtonBack.
 */
using UnityEngine;

public class Friend : MenuContents
{
	[SerializeField] private GameObject pfPanel;
	[SerializeField] private GameObject pfAdd;
	[SerializeField] private UIGrid		grid;

	// Awake
	private new void Awake()
	{
		base.Awake();

		Initialize();
	}

	// OnEnable
	private void OnEnable()
	{
		DralaVanFade.StartFadeIn( null, 0.25f );
	}

	void Initialize()
	{
		// グリッドの削除
		for (int i=0; i < grid.transform.childCount; i++)
		{
			// Destroy takes effect at the end of the frame, so childCount does not shrink while
			// this loop runs.
			Transform child = grid.transform.GetChild(i);
			Destroy (child.gameObject);
		}

		for( int i = 0; i < 20; i++ )
		{
			CreateFriendPanel(i);
		}
		
		GameObject addObj		= JalveTo.InstantiatePrefab( pfAdd
																	, grid.gameObject.transform
																	, null
																	);
		addObj.SetActive(true);
		
		// The margin panel comes from the same friend prefab and is turned into a margin by
		// MakeMarginPanel.
		CreatePanelMargin("Z margin");
		
		// リポジション
		grid.Reposition();
	}
	private void CreateFriendPanel( int id )
	{
		GameObject panelObj	= JalveTo.InstantiatePrefab( pfPanel
																, grid.gameObject.transform
																, null
																);
		FriendPanel friendPanel = panelObj.GetComponent<FriendPanel>();
		
		friendPanel.gameObject.name = id.ToString();
	}
	private void CreatePanelMargin( string name )
	{
		GameObject marginObj	= JalveTo.InstantiatePrefab( pfPanel
                                ,   grid.gameObject.transform
                                ,   name
																	);
		JalveTo.MakeMarginPanel( marginObj );

	}

	private void ButtonBack()
	{
		DralaVanFade.StartFadeOut( BackToTitle, 0.25f );
	}
}
