/*
 * Fills a grid with 25 StoryArchivePanel entries, named "0" to "24", when the menu wakes. It fades
 * in each time it is enabled. Back and menu buttons fade out over 0.25 seconds first, and the menu
 * route opens the other-menu popup before calling BackToTitle.
 */
using UnityEngine;

public class StoryArchive : MenuContents
{
    [SerializeField]
    private GameObject pfPanel;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private GameObject pfOtherMenu;

	void Awake () {
        // The base setup runs before the panels are built.
        base.Awake ();
        Initialize ();
	}

    void OnEnable(){
        DralaVanFade.StartFadeIn(null, 0.25f);
    }

    void Initialize ()
    {
        // Old children are removed first. Destroy waits until the end of the frame, so childCount
        // does not change inside the loop.
        for(int i=0;i<grid.transform.childCount;i++){
            Transform child = grid.transform.GetChild(i);
            Destroy(child.gameObject);
        }
        for (int i = 0; i < 25; ++i)
        {
            CreateStoryArchivePanel(i);
        }

        grid.Reposition();
    }

    void CreateStoryArchivePanel(int id)
    {
        GameObject goNewPanel = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform);
        StoryArchivePanel panel = goNewPanel.GetComponent<StoryArchivePanel>();
        // The object name is the only thing that tells the panels apart.
        panel.name = id.ToString();
    }

    void CreatePanelMargin(string name)
    {
        GameObject goNewPanel = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform, name);
        JalveTo.MakeMarginPanel(goNewPanel);
    }

    void ButtonBack(){
        DralaVanFade.StartFadeOut(BackToTitle, 0.25f);
    }

    void ButtonMenu(){
        DralaVanFade.StartFadeOut(OpenOtherMenu, 0.25f);
    }

    void OpenOtherMenu(){
        PopupManager.OpenPopup(Popup.Kind.Close, pfOtherMenu);
        BackToTitle();
    }
}
