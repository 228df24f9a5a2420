/*
 * Shows one cube pack: its price, its cube count without bonus, and, during an active bonus
 * period, the bonus amount and the time the bonus ends. Buying plays the decide sound and passes
 * this pack's data to the callback given to Init.
 */
using UnityEngine;
using System;

public class ShopCubeTabItem : MonoBehaviour {

	[SerializeField] private UILabel numLabel;
	[SerializeField] private UILabel bonusNumLabel;
	[SerializeField] private UILabel priceLabel;
	[SerializeField] private GameObject saleTimeObject;
	[SerializeField] private UILabel saleScheduleLabel;
	[SerializeField] private Transform bonusTransform;
	
	[SerializeField] private string numText;
	
	private System.Action<Data_cubeShop> buttonBuyCallBack;
	private Data_cubeShop cubeData;
	
	public void Init(DateTime nowTime, Data_cubeShop cubeData, Action<Data_cubeShop> buttonBuyCallBack) {
		this.buttonBuyCallBack = buttonBuyCallBack;
		this.cubeData = cubeData;
		
		this.priceLabel.text = cubeData.product_price.ToString();
		// Example: product_add_cube 55 with product_bonus_cube 5 shows 50, through the numText
		// format string.
		int addCube = cubeData.product_add_cube - cubeData.product_bonus_cube; // このゲームではチップの増加数が増減するためサーバ側の保持データから増減分を抜いて表示する
		numLabel.text = string.Format(numText, addCube);
		
		
		// The bonus display needs both dates and a non-zero bonus. nowTime must be at or after the
		// start and before the end; otherwise the sale object keeps its prefab state.
		if(cubeData.bonus_start_date != null && cubeData.bonus_end_date != null && cubeData.product_bonus_cube !=  0) {
			DateTime startTime = DateTime.Parse(cubeData.bonus_start_date);
			DateTime endTime  = DateTime.Parse(cubeData.bonus_end_date);
			if(nowTime >= startTime && nowTime < endTime) {
				this.saleTimeObject.SetActive(true);
				this.bonusNumLabel.text = "＋" + cubeData.product_bonus_cube.ToString();
				numLabel.transform.localPosition = bonusTransform.localPosition;
				this.saleScheduleLabel.text = cubeData.bonus_end_date;
				// The sale text is the converted end time followed by "まで" ("until").
				this.saleScheduleLabel.text = Shop.ConvertSaleScheduleText(endTime) + "まで";
			}
		}
	}
	
	/// <summary>
	/// The sound plays even when no callback was given.
	/// </summary>
	private void ButtonBuy() {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if(this.buttonBuyCallBack != null) {
			this.buttonBuyCallBack(cubeData);
		}
	}
}
