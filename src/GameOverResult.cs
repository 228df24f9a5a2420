/*
 * Game-over panel. Show fills in the chip count, plays the panel animation and waits for it to
 * finish, then counts the score label up from 0 over half a second along an ease-out curve. The
 * continue button calls the stored callback only after the panel animation has ended, so taps
 * before that do nothing.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// ゲームオーバー結果
/// </summary>
public class GameOverResult : MonoBehaviour
{
    [SerializeField]
    UILabel scoreLabel;
    [SerializeField]
    UILabel labelChip;
    [SerializeField]
    Animation anim;

    bool isAnimEnd;
    Action onContinue;

    /// <summary>
    /// 演出終了フラグを返します
    /// </summary>
    public bool IsAnimEnd()
    {
        return isAnimEnd;
    }

    /// <summary>
    /// 結果を表示します
    /// </summary>
    /// <param name="score">スコア</param>
    /// <param name="chip">チップ</param>
    /// <param name="onContinue">コンティニューボタンを押した時</param>
    public IEnumerator Show(int score, int chip, Action onContinue)
    {
        this.onContinue = onContinue;
        isAnimEnd = false;
        scoreLabel.text = 0.ToString();
        labelChip.text = chip.ToString("#,0");

        anim.Play("PauseAnimation");
        while (anim.isPlaying)
        {
            yield return null;
        }
        // Set before the count-up starts, so continue already works while the score is still
        // rolling.
        isAnimEnd = true;

        // スコア表示演出
        var rateFunc = Piyo.Easing.GetFunction(Piyo.Easing.Type.easeOutCubic);
        yield return StartCoroutine(Piyo.Coroutine.RateTime<int>(0, 0.5f, (rate) =>
        {
            // The floor of the eased rate times the score: at rate 0.5 easeOutCubic gives 0.875,
            // so a score of 1000 shows 875.
            scoreLabel.text = Mathf.FloorToInt(rateFunc(rate) * score).ToString("#,0");
        }));
    }

    /// <summary>
    /// コンティニューボタン
    /// </summary>
    void OnClickContinue()
    {
        if (isAnimEnd && onContinue != null)
        {
            onContinue();
        }
    }
}
