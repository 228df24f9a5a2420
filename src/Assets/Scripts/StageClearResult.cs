/*
 * Shows the stage-clear result screen. Awake puts the stage number into the title label and resets
 * the score and new-record display. Show picks the button set for tutorial or normal play and runs
 * the sequence as a coroutine. The sequence chooses the star sprite by area type, hides the stars
 * and plays the intro clip. It then counts the score up, lighting stars as thresholds are passed,
 * flags a new record and finally writes the chip count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// おなじステージクリア結果
/// </summary>
public class StageClearResult : MonoBehaviour
{
	[SerializeField]
	UISprite[] starImages = new UISprite[3];
	[SerializeField]
	UILabel labelChip;
	[SerializeField]
	UILabel stageIdDisplay;
	[SerializeField]
	ParticleSystem starAllComplete;
	[SerializeField]
	ParticleSystem[] starEffects = new ParticleSystem[3];
	[SerializeField]
	UILabel scoreLabel;
	[SerializeField]
	Animation anim;
	[SerializeField]
	GameObject newRecordObject;
	[SerializeField]
	GameObject buttonsRootNormal;
	[SerializeField]
	GameObject buttonsRootFirstTutorial;

	bool isAnimEnd;

	/// <summary>
	/// 演出終了フラグを返します
	/// </summary>
	/// <returns>演出終了フラグ</returns>
	public bool IsAnimEnd()
	{
		return isAnimEnd;
	}

	/// <summary>
	/// 起動時に呼ばれます
	/// </summary>
	void Awake()
	{
		// Stage 7 becomes "07", and every "00" in the label's text is replaced with it.
		var stageId = Global.stageInfoStatus.stageID.ToString("00");

		// UIをステージ表示
		stageIdDisplay.text = stageIdDisplay.text.Replace("00", stageId);

		newRecordObject.SetActive(false);
		scoreLabel.text = 0.ToString();
	}

	/// <summary>
	/// リザルト結果を表示します
	/// </summary>
	/// <param name="score">スコア</param>
	/// <param name="chip">チップ</param>
	public YieldInstruction Show(int score, int chip, AreaStatus.AreaType areaType)
	{
		// 初プレイチュートリアル中の場合
		var isTutorial = Global.IsFirstTutorial();

		// 初プレイチュートリアル中の場合
		buttonsRootNormal.SetActive(!isTutorial);
		buttonsRootFirstTutorial.SetActive(isTutorial);

		// Returning the coroutine lets the caller yield until the whole sequence, score count-up
		// included, has finished.
		return StartCoroutine(ShowCoroutine(score, chip, areaType));
	}

	IEnumerator ShowCoroutine(int score, int chip, AreaStatus.AreaType areaType)
	{
		string starSprite = string.Empty;
		// Other area types leave the stars with an empty sprite name.
		switch (areaType)
		{
		case AreaStatus.AreaType.Story: starSprite = "result003_0001"; break;
		case AreaStatus.AreaType.EX:    starSprite = "result003_0011"; break;
		case AreaStatus.AreaType.Event: starSprite = "result003_0021"; break;
		}

		for (int i = 0; i < 3; i++)
		{
			starImages[i].spriteName = starSprite;
			starImages[i].enabled = false;
		}

		isAnimEnd = false;
		anim.Play("PauseAnimation");
		while (anim.isPlaying)
		{
			yield return null;
		}
		// Set after the intro clip but before the score count-up and the new-record check.
		isAnimEnd = true;

		// スコア表示演出
		yield return StartCoroutine(ProductViewScoreCoroutine(score));

		// New Record
		if (Global.stageInfoStatus.highScore < score)
		{
			// Shown only when the score is strictly above the stored high score; an equal score
			// shows nothing.
			SoundManager.PlaySE(SoundManager.eSeResource.NewRecord);
			newRecordObject.SetActive(true);
		}

		labelChip.text = chip.ToString("#,0");
	}

	void ShowScore(int scoreValue)
	{
		scoreLabel.text = scoreValue.ToString("#,0");
		bool isPlayMedalSe = false;
		// Example: thresholds 1000, 2000 and 3000 with 2500 shown light the first two stars and
		// hide the third.
		for (int i = 0; i < 3; i++)
		{
			if (Global.stageInfoStatus.starScore[i] <= scoreValue)
			{
				if (starImages[i].enabled == false)
				{
					if (!isPlayMedalSe)
					{
						// 初回だけSE再生
						SoundManager.PlaySE(SoundManager.eSeResource.Medal);
						isPlayMedalSe = true;
					}

					starEffects[i].Play();
					starImages[i].enabled = true;
				}
			}
			else
			{
				// Stars above the shown value are hidden again, so repeated calls follow the
				// climbing value.
				starImages[i].enabled = false;
			}
		}
	}

	public IEnumerator ProductViewScoreCoroutine(int score)
	{
		yield return new WaitForSeconds(1.5f);

		var rateFunc = Piyo.Easing.GetFunction(Piyo.Easing.Type.easeOutCubic);
		yield return StartCoroutine(Piyo.Coroutine.RateTime<int>(0, 0.5f, (rate) =>
		{
			// The eased rate scales the final score and is floored: an eased 0.5 with score 3001
			// shows 1500.
			ShowScore(Mathf.FloorToInt(rateFunc(rate) * score));
			SoundManager.PlaySE(SoundManager.eSeResource.ScoreMotion);
		}));
		// The last threshold is the top star; reaching it plays the completion sound and effect
		// once, after the count-up.
		if (score >= Global.stageInfoStatus.starScore[(Global.stageInfoStatus.starScore.Length - 1)])
		{
			SoundManager.PlaySE(SoundManager.eSeResource.MedalComplete);
			starAllComplete.Play();
		}
	}
}
