/*
 * Shows one chip pack: its price, its chip count without bonus, and, during an active bonus
 * period, the bonus amount and the time the bonus ends. Buying plays a sound and passes the pack's
 * data to the callback given to Init.
 */
using UnityEngine;
using System;

public class ShopChipTabItem : MonoBehaviour {

	[SerializeField] private UILabel numLabel;
	[SerializeField] private UILabel bonusNumLabel;
	[SerializeField] private UILabel priceLabel;
	[SerializeField] private GameObject saleTimeObject;
	[SerializeField] private UILabel saleScheduleLabel;
	[SerializeField] private Transform bonusTransform;

	[SerializeField] private string numText;

	private System.Action<Data_chipShop> buttonBuyCallBack;
	private Data_chipShop chipData;

	public void Init(DateTime nowTime, Data_chipShop chipData, Action<Data_chipShop> buttonBuyCallBack) {
		this.buttonBuyCallBack = buttonBuyCallBack;
		this.chipData = chipData;

		priceLabel.text = chipData.price.ToString();
		// Example: add_chip 120 with bonus_chip 20 shows 100, through the numText format string.
		int addChip = chipData.add_chip - chipData.bonus_chip; // このゲームではチップの増加数が増減するためサーバ側の保持データから増減分を抜いて表示する
		numLabel.text = string.Format(numText, addChip);


		// The bonus display needs both dates and a non-zero bonus. The period includes its start
		// and excludes its end; outside it, the sale object keeps its prefab state.
		if(chipData.bonus_start_date != null && chipData.bonus_end_date != null && chipData.bonus_chip !=  0) {
			DateTime startTime = DateTime.Parse(chipData.bonus_start_date);
			DateTime endTime  = DateTime.Parse(chipData.bonus_end_date);
			if(nowTime >= startTime && nowTime < endTime) {
				saleTimeObject.SetActive(true);
				bonusNumLabel.text = "＋" + chipData.bonus_chip.ToString();
				numLabel.transform.localPosition = bonusTransform.localPosition;
				saleScheduleLabel.text = chipData.bonus_end_date;
				// The shown text is the converted end time followed by "まで" ("until").
				saleScheduleLabel.text = Shop.ConvertSaleScheduleText(endTime) + "まで";
			}
		}
	}

	private void ButtonBuy() {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if(this.buttonBuyCallBack != null) {
			this.buttonBuyCallBack(chipData);
		}
	}
}
