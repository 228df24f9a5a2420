/*
 * Shows the level-up result popup for one animal in the level shop. Open fills sprites and labels
 * from a ShopLevelTabItem's level data, choosing either a food-gauge view or an eat-power view,
 * then plays the pop-in animation. Close plays the pop-out and hides the window. Both return the
 * coroutine so a caller can yield until the animation ends. The OK handler runs the callback given
 * to Init, and Update keeps the back light spinning.
 */
using UnityEngine;
using System;
using System.Collections;

public class LevelUpResult : MonoBehaviour
{
    [SerializeField]
    private UISprite charaSprite;

    [SerializeField]
    private UISprite beforeEatPowerSprite;

    [SerializeField]
    private UISprite afterEatPowerSprite;

    [SerializeField]
    private UILabel beforeLevelLabel;

    [SerializeField]
    private UILabel afterLevelLabel;

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private Animation windowAnime;

    [SerializeField]
    private BoxCollider touchGardCollider;

    [SerializeField]
    private GameObject blackBoard;

    [SerializeField]
    private UISprite[] emptyFoodSprites;

    [SerializeField]
    private UISprite[] foodSprites;

    [SerializeField]
    private GameObject levelUpObject;

    [SerializeField]
    private GameObject eatPowerUpObject;

    [SerializeField]
    private Transform backLightTransform;

    [SerializeField]
    private ParticleSystem levelUpEffect;

    [SerializeField]
    private UILabel levelUpText;

    [SerializeField]
    private GameObject sparkLvUpObj;

    private Action okCallBack;

	/// <summary>
	/// Holds one message per animal, indexed in Open by the clamped animal id minus 1, so it must
	/// keep five entries in animal-id order.
	/// </summary>
	private readonly string[] LEVEL_UP_TEXTS = 
	{
		"噛むチカラが\u3000少し強くなりました！",
		"ツメが\u3000少し鋭くなりました！",
		"くちばしが\u3000少し硬くなりました！",
		"前歯が\u3000少し立派になりました！",
		"ほお袋が\u3000少し大きくなりました！\t"
	};

	public void Init(Action okCallBack)
	{
		this.okCallBack = okCallBack;
	}

    private void OnClickOK()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        if (this.okCallBack != null)
        {
            this.okCallBack();
        }
    }

    private void Update()
    {
        // Turns the back light 2 degrees about Z every frame, so the spin speed depends on the
        // frame rate.
        this.backLightTransform.Rotate(0, 0, 2);
    }

    public YieldInstruction Open(ShopLevelTabItem levelTabItem, Action callBack = null)
    {
        // Clamped to 1..5 so that the sprite name and the LEVEL_UP_TEXTS index stay in range; an
        // id of 7 is shown as animal 5.
        int animalId = Mathf.Clamp(levelTabItem.levelData.mst_animal_id, 1, 5);
        this.charaSprite.spriteName = string.Format(Shop.CHARA_SPRITE_NAME_FORMAT, animalId);
        this.charaSprite.transform.localScale = Global.GetSpriteDefaultScale(this.charaSprite);

        this.beforeLevelLabel.text = "Lv." + levelTabItem.levelData.user_animal_lv.ToString();
        this.afterLevelLabel.text = "Lv." + levelTabItem.levelData.after_user_animal_lv.ToString();
        this.levelUpText.text = LEVEL_UP_TEXTS[animalId-1];

        // 次のレベルが10で割れない場合は、級アップ.
        if (levelTabItem.levelData.after_user_animal_lv % 10 != 0)
        {
            this.levelUpObject.SetActive(true);
            this.eatPowerUpObject.SetActive(false);

            foreach (UISprite emptySprite in this.emptyFoodSprites)
            {
                emptySprite.spriteName = Shop.GetEmptyFoodSpriteName(levelTabItem.levelData.mst_animal_id);
                emptySprite.transform.localScale = Global.GetSpriteDefaultScale(emptySprite);
            }
            foreach (UISprite food in this.foodSprites)
            {
                food.spriteName = Shop.GetFoodSpriteName(levelTabItem.levelData.mst_animal_id);
                food.transform.localScale = Global.GetSpriteDefaultScale(food);
            }

            // The filled food count comes from the old level's last digit. Going from Lv.13 to
            // Lv.14, userFoodLevel is 3 and sprites 0 through 3 are enabled, four in all.
            var userFoodLevel = levelTabItem.levelData.user_animal_lv % 10;
            for (int i = 0; i < foodSprites.Length; i++) {
                bool visible = i <= userFoodLevel;
                foodSprites[i].enabled = visible;
            }
        }
        // それ以外の場合は、食べる力アップ.
        else
        {
            this.levelUpObject.SetActive(false);
            this.eatPowerUpObject.SetActive(true);

            // The before and after sprites are picked from the old and new levels, for example
            // Lv.19 and Lv.20.
            this.beforeEatPowerSprite.spriteName = Shop.GetBeforeEatPowerSpriteName(levelTabItem.levelData.user_animal_lv);
            this.beforeEatPowerSprite.transform.localScale = Global.GetSpriteDefaultScale(this.beforeEatPowerSprite);

            this.afterEatPowerSprite.spriteName = Shop.GetAfterEatPowerSpriteName(levelTabItem.levelData.after_user_animal_lv);
            this.afterEatPowerSprite.transform.localScale = Global.GetSpriteDefaultScale(this.afterEatPowerSprite);
        }

        // Shown only when this level-up also changed the spark level.
        this.sparkLvUpObj.SetActive(levelTabItem.levelData.spark_lv != levelTabItem.levelData.after_spark_lv);

        levelUpEffect.Play();

        // Returned so the caller can yield until the pop-in animation has finished.
        return StartCoroutine(OpenWindow(callBack));
    }

    private IEnumerator OpenWindow(Action callBack = null)
    {
        this.window.SetActive(true);
        // The touch guard blocks input while the animation plays. It is dropped only after the
        // callback has run.
        this.touchGardCollider.enabled = true;
        this.blackBoard.SetActive(true);
        this.windowAnime.Play("Popup_In");
        while (this.windowAnime.isPlaying)
        {
            yield return null;
        }

        if (callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
    }

    public YieldInstruction Close(Action callBack = null)
    {
        return StartCoroutine(CloseWindow(callBack));
    }

    private IEnumerator CloseWindow(Action callBack = null)
    {
        this.touchGardCollider.enabled = true;
        this.windowAnime.Play("Popup_Out");
        while (this.windowAnime.isPlaying)
        {
            yield return null;
        }

        // The window is hidden before the callback runs, while the black board stays up until
        // after it.
        this.window.SetActive(false);

        if (callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
        this.blackBoard.SetActive(false);
    }
}
