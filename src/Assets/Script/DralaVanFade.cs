/*
 * Fades the whole screen with one persistent black sprite, whose alpha goes to 1 to darken and to
 * 0 to brighten. Each fade runs as a coroutine on the lazily created instance and lerps from the
 * current alpha. fadingCount tracks fades in flight, so IsEndFadeIn and WaitFadeCoroutine can tell
 * when every fade has finished.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 画面全体のフェード（黒い板の透明度）
/// </summary>
public class DralaVanFade : MonoBehaviour
{
	private const float FADE_SPEED = 0.25f;

	private static DralaVanFade instance;

	private UISprite screen;
	private int fadingCount;

	/// <summary>
	/// Created on first use, kept across scene loads, and starts fully transparent.
	/// </summary>
	private static DralaVanFade Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject obj = new GameObject("DralaVanFade");
				DontDestroyOnLoad(obj);
				instance = obj.AddComponent<DralaVanFade>();
				instance.screen = obj.AddComponent<UISprite>();
				instance.screen.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}
			return instance;
		}
	}

	public static float GetFadeSpeed()
	{
		return FADE_SPEED;
	}

	/// <summary>
	/// 暗くする（終わったら callback）
	/// </summary>
	public static YieldInstruction StartFadeOut(Action callback, float time = FADE_SPEED)
	{
		return Instance.StartCoroutine(Instance.FadeCoroutine(1.0f, time, callback));
	}

	/// <summary>
	/// 明るくする（終わったら callback）
	/// </summary>
	public static YieldInstruction StartFadeIn(Action callback, float time = FADE_SPEED)
	{
		return Instance.StartCoroutine(Instance.FadeCoroutine(0.0f, time, callback));
	}

	public static bool IsEndFadeIn()
	{
		// True only when no fade is running and the screen is fully clear.
		return Instance.fadingCount == 0 && Instance.screen.alpha <= 0.0f;
	}

	public static IEnumerator WaitFadeCoroutine()
	{
		while (Instance.fadingCount > 0)
		{
			yield return null;
		}
	}

	private IEnumerator FadeCoroutine(float target, float time, Action callback)
	{
		fadingCount++;
		// Starts from the present alpha, so a fade begun part way continues without a jump. For
		// example, from 0.5 toward 0 over 0.25 s, alpha is 0.25 at t = 0.125.
		float start = screen.alpha;
		for (float t = 0.0f; t < time; t += Time.deltaTime)
		{
			screen.alpha = Mathf.Lerp(start, target, t / time);
			yield return null;
		}
		// The loop stops with t below time, so its last lerp falls short of the target; this sets
		// the exact value. A time of 0 skips the loop and lands here at once.
		screen.alpha = target;
		// The count drops before the callback, so a callback that checks IsEndFadeIn or waits on
		// fades sees this fade as finished.
		fadingCount--;
		if (callback != null)
		{
			callback();
		}
	}
}
