/*
 * Shows a sequence of reward popups, one box per reward, and credits each reward to Status when
 * its box is opened. ShowRewardWindows stores the icon atlas and item master list, records the box
 * cover's rest position and starts a coroutine. For each reward in turn, that coroutine fills the
 * window through Open, waits for the close click, then plays the close animation before the next
 * reward. Opening the box plays the lid and shine animations, swaps the closed view for the opened
 * one and calls the box-open callback that applies the reward. Callers can yield on the returned
 * YieldInstruction to wait until every reward has been shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RewardWindow : MonoBehaviour
{
	/// <summary>
	/// Values match reward_category in Data_rewards. Any other value falls through every switch, so
	/// nothing is credited and the sprite is not changed.
	/// </summary>
	public enum RewardCategory
	{
		ITEM = 1,
		CUBE = 2,
		CHIP = 3,
	}

	/// <summary>
	/// Matches reason_cd and only decides whether the congratulations sprite is shown.
	/// </summary>
	public enum RewardType
	{
		APOLOGY = 0,  // おわび
		PRESENT = 1,  // プレゼント
	}

	private readonly int HEAL_ITEM_ID; // 全回復アイテムのマスタID
	[SerializeField]
	private GameObject window = null; 
	[SerializeField]
	private Animation windowAnime = null; 
	[SerializeField]
	private BoxCollider touchGardCollider = null; 
	[SerializeField]
	private UIAtlas rewardAtlas = null;
	[SerializeField]
	private UILabel rewardLabel = null;
	[SerializeField]
	private Transform backLightTransform = null; 
	[SerializeField]
	private Animation[] shineAnimes = null; 
	[SerializeField]
	private Animation boxCoverAnime = null;
	[SerializeField]
	private UISprite rewardSprite = null;
	[SerializeField]
	private UILabel rewardNameLabel = null;
	[SerializeField]
	private UILabel rewardNumLabel = null;
	[SerializeField]
	private UISprite congratulationsSprite = null;  // おめでとうスプライト
	[SerializeField]
	private GameObject blackBoard = null;
	[SerializeField]
	private GameObject beforeOpenObject = null; // 開封前オブジェクト
	[SerializeField]
	private GameObject openedObject = null;     // 開封時オブジェクト
	private UIAtlas iconAtlas = null;
	private List<mst_item> mstItem;
	private Action clickCloseCallBack = null;
	private Action boxOpenCallBack = null;
	private readonly string CUBE_SPRITE_NAME = "reward102_0001";
	private readonly string CHIP_SPRITE_NAME = "reward101_0001";
	private readonly string HEAL_ITEM_SPRITE_NAME = "reward103_0001";
	private Vector3 boxCoverInitPosition = Vector3.zero;

	private void OnClickOpen() 
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		StartCoroutine( OpenPresentCoroutine() );
	}

	private void OnClickClose()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if (clickCloseCallBack != null)
		{
			clickCloseCallBack();
		}
	}

	/// <summary>
	/// Turns the back light 2 degrees about z every frame, so its speed follows the frame rate.
	/// </summary>
	private void Update()
	{
		// バックライト回転
		backLightTransform.Rotate(0, 0, 2.0f);
	}

	/// <summary>
	/// touchGardCollider blocks input during the 0.3 second lid animation. The reward is applied
	/// only after the opened view is showing, through boxOpenCallBack.
	/// </summary>
	private IEnumerator OpenPresentCoroutine()
	{
		touchGardCollider.enabled = true;

		// ボックスの蓋開閉　シャイン表示
		boxCoverAnime.Play();
		foreach (Animation anime in shineAnimes)
		{
			anime.Play();	
		}

		yield return new WaitForSeconds(0.3f);
		SoundManager.PlayJINGLE(SoundManager.eJingleResource.ItemGet);

		// アイテム表示オブジェクトに切り替え
		beforeOpenObject.SetActive(false);
		openedObject.SetActive(true);

		touchGardCollider.enabled = false;

		if (boxOpenCallBack != null)
		{
			boxOpenCallBack();
		}
	}

	// 報酬ウィンドウ一括表示
	public YieldInstruction ShowRewardWindows( Data_rewards[] rewards, UIAtlas iconAtlas, List<mst_item> mstItem )
	{
		this.iconAtlas = iconAtlas;
		this.mstItem = mstItem;
		// Saved before any box opens, so CloseWindow can put the lid back after the cover
		// animation has moved it.
		boxCoverInitPosition = boxCoverAnime.transform.localPosition;
		return StartCoroutine( ShowRewardWindowsCoroutine( rewards ) );
	}

	private IEnumerator ShowRewardWindowsCoroutine( Data_rewards[] rewards )
	{
		// Rewards are shown strictly one at a time: the next Open waits for both the close click
		// and the end of Close.
		for ( int i = 0; i < rewards.Length; i++ )
		{
			bool waitFlag = true;
			// ApplyReward runs when the box is opened, not when the window closes. rewards[i] is
			// read within the same iteration, before i advances.
			Open(rewards[i], delegate {
				ApplyReward( rewards[i] );
			}, delegate { 
				waitFlag = false; 
			});
			while( waitFlag )
			{
				yield return null;
			}
			yield return Close();
		}
	}

	/// <summary>
	/// Adds item_num to the matching Status counter. For ITEM, only the heal item is counted here;
	/// other items add nothing.
	/// </summary>
	private void ApplyReward( Data_rewards reward )
	{
		switch ( (RewardCategory)reward.reward_category ) {
		case RewardCategory.ITEM:
			// ライフ全回復アイテムかどうか判定
			if ( reward.mst_item_id == HEAL_ITEM_ID ) {
				Status.instance.healItem += reward.item_num;
			}
			break;
		case RewardCategory.CUBE:
			Status.instance.cube += reward.item_num;
			break;
		case RewardCategory.CHIP:
			Status.instance.chip += reward.item_num;
			break;
		}

		Status.instance.ApplyParameter();
	}

	/// <param name="rewardData">Reward data.</param>
	/// <param name="boxOpenCallBack">ボックスが開いた時の動作</param>
	/// <param name="clickCloseCallBack">このウィンドウを閉じた時の動作</param>
	private YieldInstruction Open(Data_rewards rewardData, Action boxOpenCallBack, Action clickCloseCallBack, Action callBack = null)
	{
		this.boxOpenCallBack = boxOpenCallBack;
		this.clickCloseCallBack = clickCloseCallBack;
		
		// Resets the view to the unopened box and fills the labels; for example, an item_num of 3
		// shows ×3.
		beforeOpenObject.SetActive(true);
		openedObject.SetActive(false);

		rewardNameLabel.text = rewardData.item_name;
		rewardNumLabel.text = "×" + rewardData.item_num.ToString();
		rewardLabel.text = rewardData.msg;

		switch ((RewardType)rewardData.reason_cd ) {
		case RewardType.APOLOGY:
			congratulationsSprite.gameObject.SetActive(false);
			break;
		case RewardType.PRESENT:
			congratulationsSprite.gameObject.SetActive(true);
			break;
		}

		switch ((RewardCategory)rewardData.reward_category ) {
		case RewardCategory.ITEM:
			if ( rewardData.mst_item_id == HEAL_ITEM_ID ) {
				// ライフ全回復アイテムの場合
				rewardSprite.atlas = rewardAtlas;
				rewardSprite.spriteName = HEAL_ITEM_SPRITE_NAME;
			}
			else {
				// その他のアイテム
				rewardSprite.atlas = iconAtlas;
				// Other items take their icon from iconAtlas: the code finds the matching
				// mst_item_id in the master list and appends _0008 to its image_name. If no entry
				// matches, the sprite name stays as it was.
				foreach ( mst_item item in mstItem ) {
					if ( rewardData.mst_item_id == (int)item.mst_item_id ) {
						rewardSprite.spriteName = item.image_name + "_0008";
						break;
					}
				}
			}
			break;
		case RewardCategory.CUBE:
			rewardSprite.atlas = rewardAtlas;
			rewardSprite.spriteName = CUBE_SPRITE_NAME;
			break;
		case RewardCategory.CHIP:
			rewardSprite.atlas = rewardAtlas;
			rewardSprite.spriteName = CHIP_SPRITE_NAME;
			break;
		}

		// Resets the scale for the newly chosen sprite.
		rewardSprite.transform.localScale = Global.GetSpriteDefaultScale(rewardSprite);
		return StartCoroutine(OpenWindow(callBack));
	}

	/// <summary>
	/// Shows the window and blackBoard and blocks touches until Popup_In finishes. callBack runs
	/// before touches are re-enabled.
	/// </summary>
	private IEnumerator OpenWindow(Action callBack = null)
	{
		window.SetActive(true);
		touchGardCollider.enabled = true;
		blackBoard.SetActive(true);
		windowAnime.Play("Popup_In");
		while (windowAnime.isPlaying) { yield return null; }

		if (callBack != null)
		{
			callBack();
		}

		touchGardCollider.enabled = false;
	}

	private YieldInstruction Close(Action callBack = null)
	{
		return StartCoroutine(CloseWindow(callBack));
	}

	/// <summary>
	/// The lid is reset after Popup_Out ends. blackBoard stays on until after callBack has run.
	/// </summary>
	private IEnumerator CloseWindow(Action callBack = null)
	{
		touchGardCollider.enabled = true;
		windowAnime.Play("Popup_Out");
		while (windowAnime.isPlaying) { yield return null; }
		boxCoverAnime.transform.localPosition = boxCoverInitPosition;

		window.SetActive(false);

		if (callBack != null) { 
			callBack(); 
		}

		touchGardCollider.enabled = false;
		blackBoard.SetActive(false);
	}
}
