/*
 * Builds a grid of 50 numbered tip panels plus a trailing margin panel and handles the list's
 * buttons. Each panel's button target is set to this object. ButtonTips fills the title and text
 * labels from the name of the object passed to it and creates a single popup. Back and menu
 * buttons fade out over 0.25 seconds before returning to the title, and the menu route also opens
 * the other-menu popup.
 */
using UnityEngine;

public class TipsList : MenuContents
{
    [SerializeField]
    private GameObject pfPanel;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private GameObject pfOtherMenu;
    [SerializeField]
    private UILabel lbTitle;
    [SerializeField]
    private UILabel lbText;

    [SerializeField]
    private Popup pfPopup;
    private Popup tipsPopup;

	void Awake () {
        base.Awake ();
        Initialize ();
	}

    void OnEnable(){
        // Fades in each time the list is enabled, with no callback when it finishes.
        DralaVanFade.StartFadeIn(null, 0.25f);
    }

    void Initialize ()
    {
        // Old children are cleared so a new build does not stack duplicates. Destroy waits until
        // the end of the frame, so childCount stays steady during this loop.
        for(int i=0;i<grid.transform.childCount;i++){
            Transform child = grid.transform.GetChild(i);
            Destroy(child.gameObject);
        }
        // Ids run from 1 to 50. Panel 7, for example, gets the object name "7", and its label
        // shows "007" through TipsListPanel.number.
        for (int i = 1; i <= 50; ++i)
        {
            CreateTipsPanel(i);
        }
        // The margin panel is added after the tips, so it is the last child.
        CreatePanelMargin("Z margin");

        grid.Reposition();
    }

    void CreateTipsPanel(int id)
    {
        GameObject goNewPanel = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform);
        TipsListPanel panel = goNewPanel.GetComponent<TipsListPanel>();
        panel.name = id.ToString();
        panel.number = id;
        panel.buttonTarget = this.gameObject;
    }

    void CreatePanelMargin(string name)
    {
        GameObject goNewPanel = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform, name);
        JalveTo.MakeMarginPanel(goNewPanel);
    }

    void ButtonTips(GameObject bt)
    {
        // A popup is created only while tipsPopup is null. Later presses change neither the labels
        // nor the popup.
        if(tipsPopup == null){
            lbTitle.text = bt.name;
            lbText.text = bt.name;

            tipsPopup = (Popup)Instantiate(pfPopup);
            tipsPopup.transform.parent = base.transform.parent;
            tipsPopup.transform.localPosition = new Vector3(0.0f, 0.0f, -100.0f);
            tipsPopup.transform.localScale = new Vector3(1f, 1f, 1f);
        }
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
