/*
 * One stage button in stage select. Init fills it with the stage number, star icons and a
 * background for the area type, and re-enables it. DisableSelect greys it out and blocks clicks,
 * and a click plays a sound and passes this button to the callback given to Init.
 */
using UnityEngine;

public class ButtonStage : MonoBehaviour {
	[SerializeField]
	private UISprite backGround;
	[SerializeField]
	private UISprite[] starIcons;
	[SerializeField]
	private UILabel numLabel;
	[SerializeField]
	private BoxCollider clickCollider;
	[SerializeField]
	private Color disableColor;
	[SerializeField]
	private UIButton uiButton;
	private System.Action<ButtonStage> selectedCallBack;

	public int stageID {get; private set;}

	/// <summary>
	/// starIcons needs at least three entries. Stars below starNum are shown, so a starNum of 2
	/// lights the first two. The number is padded to two digits, so id 7 shows as 07.
	/// </summary>
	public void Init(System.Action<ButtonStage> selectedCallBack, int id, AreaStatus.AreaType areaType, int starNum, bool isLast) {
		this.selectedCallBack = selectedCallBack;
		this.stageID = id;

		string starIconSpriteName = string.Empty;
		switch ( areaType ) {
		case AreaStatus.AreaType.Story:
			starIconSpriteName = "stageselect003_0201";
			break;
		case AreaStatus.AreaType.EX:
			starIconSpriteName = "stageselect003_0211";
			break;
		case AreaStatus.AreaType.Event:
			starIconSpriteName = "stageselect003_0221";
			break;
		}
		for ( int i = 0; i < 3; i++ ) {
			starIcons[i].spriteName = starIconSpriteName;
			starIcons[i].transform.localScale = Global.GetSpriteDefaultScale(starIcons[i]);
			starIcons[i].enabled = ( i < starNum );
		}
		numLabel.enabled = true;
		numLabel.text = string.Format("{0:D2}", stageID);
		// 15ステージ目で背景が変わる
		if(stageID == 15) {
			backGround.spriteName = "gui051_0001";
		} else {
			backGround.spriteName = isLast ? "gui052_0001" : "gui050_0001";
		}
		Vector3 scale = Global.GetSpriteDefaultScale(backGround);
		backGround.transform.localScale = scale;
		// The collider gets the same size as the background, so the click area matches it.
		clickCollider.size = scale;
		backGround.color = Color.white;
		uiButton.isEnabled = true;
	}

	/// <summary>
	/// Init undoes every change made here, so a button can be reused after being disabled.
	/// </summary>
	public void DisableSelect() {
		for ( int i = 0; i < 3; i++ ) {
			starIcons[i].enabled = false;
		}
		backGround.color = disableColor;
		numLabel.enabled = false;
		uiButton.isEnabled = false;
	}

	private void Selected() {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if ( selectedCallBack != null ) {
			selectedCallBack(this);
		}
	}
}
