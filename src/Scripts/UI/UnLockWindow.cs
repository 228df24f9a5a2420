/*
 * Unlock dialog for one area. Open fills labels and requirement rows from an AreaStatus, decides
 * which unlock buttons show and where, and opens the dialog with OnClickButton as its handler. The
 * chip and cube buttons first ask for confirmation. On confirmation, RequestUnLock posts to
 * game/Unlock while a touch guard blocks input. SuccessUnLock then acts on the server's result
 * code: it updates balances and calls back, offers the shop, or shows a message. Callbacks passed
 * to Open are kept for these later steps.
 */
using System;
using UnityEngine;

public class UnLockWindow : MonoBehaviour
{
    [SerializeField]
    private DialogBase m_Dialog;

    /// <summary>
    /// Enabled while the unlock request is in flight to block touches; both the success and error
    /// handlers turn it off.
    /// </summary>
    [SerializeField]
    private UnityEngine.BoxCollider touchGardCollider;

    [SerializeField]
    private UnLockRequirementItem[] requirementItem;

    [SerializeField]
    private UIButton m_ForceUnlockButton;

    [SerializeField]
    private UIButton m_NormalUnLockButton;

    [SerializeField]
    private Transform m_LeftButtonTransform;

    [SerializeField]
    private Transform m_RightButtonTransform;

    [SerializeField]
    private Transform m_CenterButtonTransform;

    [SerializeField]
    private UILabel m_ForcePriceLabel;

    [SerializeField]
    private UILabel m_NormalPriceLabel;

    [SerializeField]
    private UILabel totalStarLabel;

    [SerializeField]
    private UILabel nextRewardStarLabel;

    [SerializeField]
    private UISprite areaSprite;

    [SerializeField]
    private DialogBase messageDialog;

    [SerializeField]
    private UILabel messageLabel;

    [SerializeField]
    private DialogBase twoSelectionDialog;

    [SerializeField]
    private UILabel twoSelectionDialogLabel;

    [SerializeField]
    private UILabel areaAboutLabel;

    [SerializeField]
    private GameObject starNumsObj;

    [SerializeField]
    private UILabel forceUnlockLabel;

    [SerializeField]
    private GameObject leadShopObj;

    [SerializeField]
    private UILabel m_StageNumLabel;

    [SerializeField]
    private UISprite m_DifficultySprite;

    [SerializeField]
    private UILabel m_RewardLabel;

    [SerializeField]
    private UISprite[] m_NormalUnLockSprites;

    private AreaStatus m_AreaStatus;

    private System.Action<int> m_UnLockCallBack;

    private System.Action m_BackCallBack;

    private System.Action m_OpenShopCallBack;
    
    /// <summary>
    /// True only if every shown requirement row reports isClear; it gates the chip unlock button.
    /// </summary>
    private bool m_IsClearAllRequirement;

    private int m_AreaIndex;

    /// <summary>
    /// White leaves the sprites' own colour; the grey tint marks the chip button as unusable.
    /// </summary>
    private readonly Color32 READONLY_BUTTON_ENABLE_COLOR = new Color32(255,255,255,255);

    private readonly Color32 READONLY_BUTTON_DISABLE_COLOR = new Color32(123,123,123,255);

    private const string CONST_DIFFICULTY_SPRITE_FORMAT = "unlock001_{0:D4}";

    private void OnClickBack()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);
        if (this.m_BackCallBack != null)
        {
            this.m_BackCallBack();
        }
    }

    private void OnClickNormalUnLock()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        this.twoSelectionDialogLabel.text = "チップを使って\nアンロックしますか？";
        // Choice 0 is confirm and 1 is cancel, as PlayButtonSound shows. The request is sent only
        // after the confirmation dialog has finished closing.
        this.twoSelectionDialog.Open(delegate(int n)
        {
            this.PlayButtonSound(n);
            this.twoSelectionDialog.Close(delegate
            {
                if (n == 0)
                {
                    this.RequestUnLock(false);
                }
            });
        }, null);
    }

    private void OnClickForceUnLock()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        this.twoSelectionDialogLabel.text = "キューブを使って\nアンロックしますか？";
        this.twoSelectionDialog.Open(delegate(int n)
        {
            this.PlayButtonSound(n);
            this.twoSelectionDialog.Close(delegate
            {
                if (n == 0)
                {
                    this.RequestUnLock(true);
                }
            });
        }, null);
    }

    private void PlayButtonSound(int num)
    {
        switch (num)
        {
            case 0:
                SoundManager.PlaySE(SoundManager.eSeResource.Decide);
                break;
            case 1:
                SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
                break;
        }
    }


    private void RequestUnLock(bool forceUnlock)
    {
        touchGardCollider.enabled = true;
        System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
        dictionary["user_id"] = Status.instance.userId;
        dictionary["area_id"] = m_AreaStatus.id;
        // The server receives 1 for a cube unlock and 0 for a chip unlock.
        dictionary["force_unlock"] = forceUnlock ? 1 : 0;
        ServerAccess.Request(
            "game/Unlock", 
            dictionary, 
            delegate(object o)
            {
                this.touchGardCollider.enabled = false;
                this.SuccessUnLock(o);
            }, 
            delegate(string s)
            {
                this.touchGardCollider.enabled = false;
            }
        );
    }

    private void SuccessUnLock(object obj)
    {
        Data_Unlock unlockData = new Data_Unlock(obj); 
        // On result 1, the returned balances replace the local ones before the callback, and the
        // area is marked unlocked after it.
        if (unlockData.result == 1)
        {
            Status.instance.chip = unlockData.user_chip;
            Status.instance.cube = unlockData.user_cube;
            Status.instance.ApplyParameter();
            if (this.m_UnLockCallBack != null)
            {
                this.m_UnLockCallBack(m_AreaIndex);
            }
            m_AreaStatus.SetUnlockFlag(true);
        }
        else if (unlockData.result == -2)
        {
            this.twoSelectionDialogLabel.text = string.Empty;
            this.leadShopObj.SetActive(true);
            this.twoSelectionDialog.Open(delegate(int n)
            {
                this.PlayButtonSound(n);
                this.twoSelectionDialog.Close(delegate
                {
                    this.leadShopObj.SetActive(false);
                    if (n == 0)
                    {
                        Shop.firstTab = Shop.Tab.Cube;
                        if (this.m_OpenShopCallBack != null)
                        {
                            this.m_OpenShopCallBack();
                        }
                    }
                });
            }, null);
        }
        else if (unlockData.result == -3)
        {
            this.OpenMessageDialog("チップが足りません");
        }
    }

    private void OpenMessageDialog(string message)
    {
        this.messageLabel.text = message;
        this.messageDialog.Open(delegate(int n)
        {
            SoundManager.PlaySE(SoundManager.eSeResource.Decide);
            this.messageDialog.Close(null);
        }, null);
    }

    private void OnClickButton(int num)
    {
        // The dialog's button index maps by eButton's order: 0 back, 1 chip unlock, 2 cube unlock.
        switch ((eButton)num)
        {
            case eButton.Back: OnClickBack(); break;
            case eButton.Unlock: OnClickNormalUnLock(); break;
            case eButton.ForceUnlock: OnClickForceUnLock(); break;
        }
    }

    private enum eButton
    {
        Back,
        Unlock,
        ForceUnlock
    }

    public YieldInstruction Open(AreaStatus areaStatus, int areaIndex, UIAtlas atlas, string spriteName, int totalStar, int nextRewardStar, Action<int> unLockCallBack, Action backCallBack, Action openShopCallBack, Action openCallBack = null)
    {
        this.m_AreaStatus = areaStatus;
        this.m_AreaIndex = areaIndex;
        this.m_UnLockCallBack = unLockCallBack;
        this.m_BackCallBack = backCallBack;
        this.m_OpenShopCallBack = openShopCallBack;

        // Adds thousands separators, e.g. 12345 becomes 12,345.
        this.totalStarLabel.text = string.Format("{0:#,0}", totalStar);
        this.nextRewardStarLabel.text = string.Format("{0:#,0}", nextRewardStar);
        this.areaSprite.atlas = atlas;
        this.areaSprite.spriteName = spriteName;
        m_NormalPriceLabel.text = areaStatus.unlockChip.ToString();
        m_ForcePriceLabel.text = areaStatus.forceUnlockCube.ToString();
        this.areaAboutLabel.text = areaStatus.description;
        this.m_StageNumLabel.text = areaStatus.stageStatusList.Length.ToString();

        // Difficulty is clamped to 1 to 5 and offset by 3, so 2 gives unlock001_0005, while 0 and
        // 9 fall back to 0004 and 0008.
        int spriteNum = 3 + Mathf.Clamp(areaStatus.difficulty, 1, 5);
        m_DifficultySprite.spriteName = string.Format(CONST_DIFFICULTY_SPRITE_FORMAT, spriteNum);
        m_DifficultySprite.transform.localScale = Global.GetSpriteDefaultScale(m_DifficultySprite);

        if (string.IsNullOrEmpty(areaStatus.clearReward)) m_RewardLabel.text = "無し";
        else m_RewardLabel.text = areaStatus.clearReward;
        
        bool isDefaultArea = (areaStatus.areaType == AreaStatus.AreaType.Story);
        this.starNumsObj.SetActive(isDefaultArea);
        this.totalStarLabel.gameObject.SetActive(isDefaultArea);
        this.nextRewardStarLabel.gameObject.SetActive(isDefaultArea);

        m_IsClearAllRequirement = true;
        // Conditions fill rows in order. Extra rows are hidden and extra conditions are ignored;
        // with no conditions, every requirement counts as met.
        for (int i = 0; i < this.requirementItem.Length; i++)
        {
            if (i < areaStatus.unlockConditions.Length)
            {
                this.requirementItem[i].gameObject.SetActive(true);
                this.requirementItem[i].SetStatus(areaStatus.unlockConditions[i]);       
                m_IsClearAllRequirement &= this.requirementItem[i].isClear;
            }
            else
            {
                this.requirementItem[i].gameObject.SetActive(false);
            }
        }

        // A zero price hides that button. When both show, cube goes left and chip right; otherwise
        // the one shown is centred. Only the chip button depends on the requirements.
        bool hasForceUnlockButton = (areaStatus.forceUnlockCube != 0);
        bool hasNormalUnlockButton = (areaStatus.unlockChip != 0);

        m_NormalUnLockButton.gameObject.SetActive(hasNormalUnlockButton ? true : false);
        m_NormalUnLockButton.transform.localPosition = hasForceUnlockButton ? m_RightButtonTransform.localPosition : m_CenterButtonTransform.localPosition;
        m_ForceUnlockButton.gameObject.SetActive(hasForceUnlockButton ? true : false);
        m_ForceUnlockButton.transform.localPosition = hasNormalUnlockButton ? m_LeftButtonTransform.localPosition : m_CenterButtonTransform.localPosition;
        m_NormalUnLockButton.isEnabled = m_IsClearAllRequirement;
        Color32 normalUnlockButtonColor = m_IsClearAllRequirement ? READONLY_BUTTON_ENABLE_COLOR : READONLY_BUTTON_DISABLE_COLOR; 
        foreach (var e in m_NormalUnLockSprites) e.color = normalUnlockButtonColor;

        return m_Dialog.Open(OnClickButton, openCallBack);
    }

    public YieldInstruction Close(Action callBack = null)
    {
        return m_Dialog.Close(callBack);
    }


    /// <summary>
    /// Reads the unlock response: the result code and the updated chip and cube counts.
    /// </summary>
    private class Data_Unlock : Data_base
    {
        public int result { get; set; }
        public int user_chip { get; set; }
        public int user_cube { get; set; }
        
        public Data_Unlock(object obj) : base(obj)
        {
            result = Data.GetInt(this, "result");
            user_chip = Data.GetInt(this, "user_chip");
            user_cube = Data.GetInt(this, "user_cube");
        }
    }
}
