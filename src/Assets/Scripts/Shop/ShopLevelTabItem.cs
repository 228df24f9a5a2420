/*
 * One row of the level shop for a single animal. Init shows the animal's character sprite, name
 * and spark sprite, then UpdateData fills in the rest. Below the max level the row shows eat
 * power, price, current level, a food gauge and the next spark level; at the max level it switches
 * to the max-level view. The buy button passes the row back through the callback given to Init.
 */
using UnityEngine;
using System;

public class ShopLevelTabItem : MonoBehaviour
{
    /// <summary>
    /// Both arrays are indexed by the animal id minus 1, clamped to 0..4, so each must keep five
    /// entries in animal-id order.
    /// </summary>
    private readonly string[] READONLY_ANIMALNAME =
    {
        "角犬",
        "角猫",
        "角鳥",
        "角兎",
        "角ハム",
    };

	private readonly string[] READONLY_ANIMALSPRITE =
    {
        "shop022_0101",
        "shop022_0102",
        "shop022_0103",
        "shop022_0104",
        "shop022_0105",
    };

    [SerializeField]
    private UISprite[] charaSprites;

    [SerializeField]
    private UISprite eatPowerSprite;

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UILabel priceLabel;

	[SerializeField] UILabel m_NowLevelLabel;

	/// <summary>
	/// 食べ物のゲージ
	/// </summary>
	[SerializeField]
	private UISprite[] emptyFoodSprites;
	
    [SerializeField]
    private UISprite[] foodSprites;
	
    [SerializeField]
    private GameObject m_GivingLevelObject;

    [SerializeField]
    private GameObject m_MaxLevelObject;

    [SerializeField]
    private UILabel m_MaxLevelLabel;

    [SerializeField]
    private UISprite maxEatPowerSprite;

    [SerializeField]
    private UILabel m_SparkLevelLabel;

    [SerializeField]
    private UILabel m_NextSparkLevelLabel;

    [SerializeField]
    private UILabel m_NextSparkUpLabel;

    [SerializeField]
    private UISprite m_SparkSprite;

    public Data_levelShop levelData { get; private set; }

    private Action<ShopLevelTabItem> buttonBuyCallBack;

    public void Init(Data_levelShop levelData, Action<ShopLevelTabItem> buttonBuyCallBack)
    {
        this.buttonBuyCallBack = buttonBuyCallBack;

        // Only the sprite whose position plus 1 equals mst_animal_id is shown. An id outside the
        // array hides all of them.
        for (int i = 0; i < this.charaSprites.Length; i++)
        {
            bool isEnabled = (i + 1) == levelData.mst_animal_id ;
            this.charaSprites[i].gameObject.SetActive(isEnabled);
        }

        // Clamped so that out-of-range ids still pick a name; for example, id 7 uses the fifth
        // entry.
        int id = Mathf.Clamp(levelData.mst_animal_id - 1, 0, 4);

        this.nameLabel.text = READONLY_ANIMALNAME[id];
        this.m_SparkSprite.spriteName = READONLY_ANIMALSPRITE[id];

        UpdateData(levelData);
    }

	/// <summary>
	/// 食べ物ゲージのスプライトの状態をレベル設定
	/// </summary>
	/// <param name="lv">レベル.</param>
	private void SetFoodSpriteStatus(int lv, int animalID)
    {
        // The filled count is the level's last digit: Lv.23 fills sprites 0 to 2, and Lv.30 fills
        // none. emptyFoodSprites must be at least as long as foodSprites, since both are read with
        // the same index.
        int foodLevel = lv % 10;

        for (int i = 0; i < this.foodSprites.Length; i++)
        {
            bool isFullFood = i < foodLevel;

            this.emptyFoodSprites[i].spriteName = Shop.GetEmptyFoodSpriteName(animalID);
            this.emptyFoodSprites[i].transform.localScale = Global.GetSpriteDefaultScale(this.emptyFoodSprites[i]);

            this.foodSprites[i].spriteName = Shop.GetFoodSpriteName(animalID);
            this.foodSprites[i].transform.localScale = Global.GetSpriteDefaultScale(this.foodSprites[i]);

            this.foodSprites[i].enabled = isFullFood;
        }
    }
    public void UpdateData(Data_levelShop newData)
    {
        this.levelData = newData;

        // 未レベルMAXの場合.
        if (newData.user_animal_lv < newData.animal_max_lv)
        {
            this.eatPowerSprite.spriteName = Shop.GetBeforeEatPowerSpriteName(newData.user_animal_lv);
            this.eatPowerSprite.transform.localScale = Global.GetSpriteDefaultScale(this.eatPowerSprite);

            this.priceLabel.text = newData.price.ToString();
            this.m_NowLevelLabel.text = "Lv." + newData.user_animal_lv.ToString();

			SetFoodSpriteStatus(newData.user_animal_lv, newData.mst_animal_id);

            // A next spark level of 0 hides both next-spark labels.
            if(newData.next_spark_animal_lv != 0)
            {
                this.m_NextSparkLevelLabel.gameObject.SetActive(true);
                this.m_NextSparkUpLabel.gameObject.SetActive(true);
                m_NextSparkLevelLabel.text = string.Format("Lv.{0}で", newData.next_spark_animal_lv);
            }
            else
            {
                this.m_NextSparkLevelLabel.gameObject.SetActive(false);
                this.m_NextSparkUpLabel.gameObject.SetActive(false);
            }
        }
        // レベルMAXの場合.
        else
        {
            // The max-level view replaces the in-progress view.
            this.m_GivingLevelObject.SetActive(false);
            this.m_MaxLevelObject.SetActive(true);

            this.maxEatPowerSprite.spriteName = Shop.GetBeforeEatPowerSpriteName(newData.user_animal_lv);
            this.maxEatPowerSprite.transform.localScale = Global.GetSpriteDefaultScale(this.maxEatPowerSprite);

            this.m_MaxLevelLabel.text = "Lv." + newData.user_animal_lv.ToString();
        }

        // Updated in both branches from the stored data.
        m_SparkLevelLabel.text = "[fee74f]スパークLv." + this.levelData.spark_lv.ToString();
    }

    /// <summary>
    /// Plays the decide sound and passes this row, whose levelData the caller can read.
    /// </summary>
    private void ButtonBuy()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        if (this.buttonBuyCallBack != null)
        {
            this.buttonBuyCallBack(this);
        }
    }
}
