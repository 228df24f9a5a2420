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
			Transform child = grid.transform.GetChild(i);
			Destroy (child.gameObject);
		}

		for( int i = 0; i < 20; i++ )
		{
			CreateFriendPanel(i);
		}
		
		GameObject pfAnimalObj		= JalveTo.InstantiatePrefab( pfAdd
																	, grid.gameObject.transform
																	, null
																	);
		pfAnimalObj.SetActive(true);
		
		CreatePanelMargin("Z margin");
		
		// リポジション
		grid.Reposition();
	}
	private void CreateFriendPanel( int id )
	{
		GameObject pfAnimalObj	= JalveTo.InstantiatePrefab( pfPanel
																, grid.gameObject.transform
																, null
																);
		FriendPanel AP_component = pfAnimalObj.GetComponent<FriendPanel>();
		
		AP_component.gameObject.name = id.ToString();
	}
	private void CreatePanelMargin( string name )
	{
		GameObject pfAnimalObj	= JalveTo.InstantiatePrefab( pfPanel
                                ,   grid.gameObject.transform
                                ,   name
																	);
		JalveTo.MakeMarginPanel( pfAnimalObj );

	}

	private void ButtonBack()
	{
		DralaVanFade.StartFadeOut( BackToTitle, 0.25f );
	}
}
