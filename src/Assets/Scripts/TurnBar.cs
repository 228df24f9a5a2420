/*
 * Turns a score into a slider gauge with star markers at the score thresholds. Setup sets the
 * gauge sprite for the area type, checks the thresholds, then places each star between two anchors
 * by its share of the highest threshold. SetGauge fills the slider with the score's share of that
 * same maximum.
 */
using UnityEngine;

/// <summary>
/// ミニおなじのターンゲージを扱います
/// Sliderを利用しているため、NGUIのSliderを機能を利用しています。
/// </summary>
public class TurnBar : MonoBehaviour
{
	int[] scoreList;
	UISlider slider;

	// ゲージ内のスターをおく場所の起点を設定
	public Transform starMinPosition;
	public Transform starMaxPosition;

	// ゲージ内のスターを生成
	// アニメーションを再生させる時にエフェクト的なものが欲しい時はScriptではなくPrefabを生成する
	public UISprite[] starList;

	/// <summary>
	/// ScoreListの最大スコアを返します。
	/// ※ ScoreListは1始まりを想定している
	/// </summary>
	/// <value>ScoreListの最後の要素</value>
	int scoreMax
	{
		get
		{
			return scoreList[scoreList.Length - 1];
		}
	}

	void Awake()
	{
		slider = GetComponent<UISlider>();

		// Sized to the star count, so Setup accepts only a list of the same length.
		scoreList = new int[starList.Length];
	}

	/// <summary>
	/// 内部のスコアを更新し、表示位置を計算
	/// </summary>
	/// <param name="scoreList">スコア表示のリスト</param>
	public void Setup(int[] scoreList, AreaStatus.AreaType areaType)
	{
		string gaugeSpriteName = string.Empty;
		switch (areaType)
		{
		case AreaStatus.AreaType.Story: gaugeSpriteName = "main100_0601"; break;
		case AreaStatus.AreaType.EX   : gaugeSpriteName = "main100_0611"; break;
		case AreaStatus.AreaType.Event: gaugeSpriteName = "main100_0621"; break;
		}

		// ゲージのスプライトを置き換え
		foreach (var item in starList)
		{
			item.spriteName = gaugeSpriteName;
		}

		if (slider == null)
		{
			return;
		}
		if (scoreList.Length != starList.Length)
		{
			return;
		}

		// Thresholds must rise strictly; any failed check leaves the earlier thresholds and star
		// positions unchanged.
		for (int i = 1; i < scoreList.Length; i++)
		{
			if (scoreList[i-1] >= scoreList[i])
			{
				return;
			}
		}

		scoreList.CopyTo(this.scoreList, 0);

		Vector3 min = starMinPosition.position;
		Vector3 max = starMaxPosition.position;
		for (int i = 0; i < starList.Length; i++)
		{
			// Thresholds 1000, 2000 and 4000 put the stars at 0.25, 0.5 and 1.0 of the way from
			// the min anchor to the max anchor.
			starList[i].transform.position = Vector3.Lerp(min, max, (float)scoreList[i]/scoreMax);
		}
	}

	/// <summary>
	/// スコアに合わせて、ゲージバーを動かします
	/// </summary>
	/// <param name="score">スコア</param>
	public void SetGauge(int score)
	{
		if (slider == null)
		{
			return;
		}

		// A score of 3000 against a maximum of 4000 sets 0.75; anything higher is clamped to 1.
		slider.sliderValue = Mathf.Clamp01((float)score/scoreMax);
	}
}
