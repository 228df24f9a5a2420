/*
 * Shows one unlock requirement row. SetStatus picks the icon, board and check mark from the
 * condition's unlock_cd and sets isClear. It fills the explanation from the format string at the
 * same index.
 */
using UnityEngine;

public class UnLockRequirementItem : MonoBehaviour 
{
	[SerializeField]
	private UISprite iconSprite;

	[SerializeField]
	private UISprite checkSprite;

	[SerializeField]
	private UISprite boardSprite;

	[SerializeField]
	private UILabel explanationLabel;

	public bool isClear{ get; private set; }

	/// <summary>
	/// Indexed directly by unlock_cd, so the entries follow the Code order 0 to 5; {0} receives
	/// unlock_cost and {1} a current count.
	/// </summary>
	private static readonly string[] requirementFormat = 
	{"キューブを{0}個使ってアンロック",
		"チップを{0}枚使ってアンロック",
		"勲章を{0}枚集める\n（現在{1}枚）",
		"エリア{0}をクリアする",
		"動物を合計{0}Lvまで\n育てる（現在{1}Lv）",
		"フレンドを{0}人登録する\n（現在{1}人）"
	};

	public enum Code
	{
		NONE = -1,
		CUBE = 0,
		CHIP = 1,
		STAR = 2,
		AREA = 3,
		ANIMAL = 4,
		FRIEND = 5
	}

	private const int CUBE_CODE = 0;

	private const string CUBE_SPRITE = "icon002_0005";
	private const string CHIP_SPRITE = "icon001_0002";
	private const string CHECK_BOX_SPRITE = "frame003_0001";
	private const string NORMAL_BOARD_SPRITE = "frame004_0001";
	private const string GREEN_BOARD_SPRITE = "frame004_0002";

	public void SetStatus(Data.Data_getAreaList.Data_UnlockConditions unlockData)
	{
		int gotStarNum = 0;
		// isClear starts true, so AREA, ANIMAL and FRIEND conditions, which set nothing below,
		// count as met.
		this.isClear = true;
		// Cube and chip conditions are prices, not goals: they get a green board, no check mark,
		// and are always clear.
		if (unlockData.unlock_cd == (int)UnLockRequirementItem.Code.CUBE) {
			iconSprite.spriteName = CUBE_SPRITE;
			boardSprite.spriteName = GREEN_BOARD_SPRITE;
			checkSprite.enabled = false;
			isClear = true;
		} else if (unlockData.unlock_cd == (int)UnLockRequirementItem.Code.CHIP) {
			iconSprite.spriteName = CHIP_SPRITE;
			boardSprite.spriteName = GREEN_BOARD_SPRITE;
			checkSprite.enabled = false;
			isClear = true;
		} else {
			iconSprite.spriteName = CHECK_BOX_SPRITE;
			boardSprite.spriteName = NORMAL_BOARD_SPRITE;
			switch ((UnLockRequirementItem.Code)unlockData.unlock_cd) {
				case UnLockRequirementItem.Code.STAR:
					isClear = Status.instance.totalStar >= unlockData.unlock_cost;
					gotStarNum = Status.instance.totalStar;
					break;
				case UnLockRequirementItem.Code.AREA:
					break;
				case UnLockRequirementItem.Code.ANIMAL:
					break;
				case UnLockRequirementItem.Code.FRIEND:
					break;
			}
			checkSprite.enabled = this.isClear;
		}
		// {1} is 0 for every code except STAR, where it is the player's total stars; unlock_cd
		// must be 0 to 5 to index the array.
		explanationLabel.text = string.Format(requirementFormat[unlockData.unlock_cd], unlockData.unlock_cost, gotStarNum);
	}
}
