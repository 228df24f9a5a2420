/*
 * Fills an animal list screen on Awake. It loads the icon textures and clears any children the
 * grid already has. It then adds 25 panels named 1 to 25, all showing the BARD icon texture,
 * appends two margin panels and repositions the grid. The screen fades in whenever it is enabled
 * and fades out before returning to the title from ButtonBack.
 */
using UnityEngine;

public class Customize : MenuContents
{
	[SerializeField] private GameObject	pfAnimalPanel;
	[SerializeField] private UIGrid		Grid;	

	AnimalPanelIcon animalPanelIcon;

	// Awake
	private new void Awake()
	{
		// base.Awake runs first, before the grid is filled.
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
		animalPanelIcon = new AnimalPanelIcon();
		animalPanelIcon.Load();

		// グリッドの削除
		for (int i=0; i < Grid.transform.childCount; i++)
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed and indexing
			// by i reaches every old child.
			Transform child = Grid.transform.GetChild(i);
			Destroy (child.gameObject);
		}

		// 上下にマージンを持たせます
		for( int i = 1; i <= 25; i++ )
		{
			CreateAnimalPanel(i);
		}
		CreateAnimalPanelMargin("Z margin");
		CreateAnimalPanelMargin("Z margin");
		
		// リポジション
		Grid.Reposition();
	}
	private void CreateAnimalPanel( int id )
	{
		GameObject pfAnimalObj	= JalveTo.InstantiatePrefab( pfAnimalPanel
																	, Grid.gameObject.transform
																	, null
																	);
		AnimalPanel AP_component = pfAnimalObj.GetComponent<AnimalPanel>();

		IconSetter icon_setter = pfAnimalObj.GetComponent<IconSetter>();

		// Every panel gets this same texture; if the file was missing, it is the empty texture
		// created by Load.
		icon_setter.iconObject.mainTexture = animalPanelIcon.getIconTexture( AnimalPanelIcon.AnimalPanelIconType.BARD );

		AP_component.gameObject.name = id.ToString();
	}
	private void CreateAnimalPanelMargin( string name )
	{
		GameObject pfAnimalObj	= JalveTo.InstantiatePrefab( pfAnimalPanel
																	, Grid.gameObject.transform
																	, name
																	);
		JalveTo.MakeMarginPanel( pfAnimalObj );

	}

	private void ButtonBack()
	{
		DralaVanFade.StartFadeOut( BackToTitle, 0.25f );
	}
}
