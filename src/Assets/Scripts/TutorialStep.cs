/*
 * Guides one tutorial step. It limits which board cells may be picked and when a traced line may
 * be deleted, and loops a guide stick along the path to trace. All of this is active only with at
 * least three path points and both stick references; otherwise every pick and deletion is allowed.
 * Awake builds X, Y and alpha curves from the path. Update plays them in a loop, and OnEnable
 * restarts the loop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// チュートリアルの各ステップで選択できるパネルとなぞり操作の案内を扱います
/// </summary>
public class TutorialStep : MonoBehaviour
{
	[SerializeField]
	bool isDragOrderLimit;
	[SerializeField]
	Vector2[] dragPosList;
	[SerializeField]
	Transform stickTrans;
	[SerializeField]
	UIWidget stickWidget;
	float stickAnimTime;
	float stickAnimTimeMax;
	AnimationCurve stickAnimCurveX;
	AnimationCurve stickAnimCurveY;
	AnimationCurve stickAnimCurveAlpha;

	public bool isEnableStickAnim
	{
		get;
		private set;
	}

	/// <summary>
	/// Rounds each coordinate half up to a cell: (2.4, 3.6) matches cell (2, 4).
	/// </summary>
	static bool CanSelectCheck(Vector2 pos, int x, int y)
	{
		return
			(Mathf.FloorToInt(pos.x + 0.5f) == x) &&
			(Mathf.FloorToInt(pos.y + 0.5f) == y)
			;
	}

	public bool CanSelectPanel(int index, int x, int y)
	{
		if (!isEnableStickAnim)
		{
			return true;
		}

		// Picks beyond the end of the path are refused.
		if (dragPosList.Length <= index)
		{
			return false;
		}

		// In ordered mode the nth pick must be the nth path point; otherwise any path point is
		// accepted at any position.
		if (isDragOrderLimit)
		{
			return CanSelectCheck(dragPosList[index], x, y);
		}
		else
		{
			foreach (var v in dragPosList)
			{
				if (CanSelectCheck(v, x, y))
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool CanDeletePanel(int lineLength)
	{
		if (!isEnableStickAnim)
		{
			return true;
		}
		// Deletion needs a line of exactly the path's length, no shorter and no longer.
		return (dragPosList.Length == lineLength);
	}

	Vector2 CalcPos(Vector2 pos)
	{
		// 90 units per cell, with odd columns raised half a cell: (1, 2) maps to (90, 225) and (2,
		// 2) to (180, 180).
		pos.y = (pos.y + (Mathf.FloorToInt(pos.x + 0.5f)%2)*0.5f)*90.0f;
		pos.x = pos.x*90.0f;
		return pos;
	}

	void SetFlatTangents(List<Keyframe> keys)
	{
		float flatTangent = 0f;

		for (int i = 0; i < keys.Count; i++)
		{
			Keyframe k = keys[i];
			k.inTangent = flatTangent;

			if (i < keys.Count - 1)
			{
				Keyframe next = keys[i + 1];
				// Each segment's slope becomes the out tangent of its start key and the in tangent
				// of its end key, so the curve moves in straight lines; the first in tangent is 0.
				flatTangent = (next.value - k.value) / (next.time - k.time);
				k.outTangent = flatTangent;
			}

			keys[i] = k;
		}
	}

	void OptimizeFlatKeys(List<Keyframe> keys)
	{
		// Walks backwards so removals don't shift keys not yet checked; an interior key whose
		// slope doesn't change, such as the middle of three collinear points, is dropped.
		for (int i = keys.Count - 2; i > 0; i--)
		{
			if (Mathf.Abs(keys[i].inTangent - keys[i].outTangent) < 0.001f)
			{
				keys.RemoveAt(i);
			}
		}
	}

	void MakeStickAnimCurve()
	{
		var keysX = new List<Keyframe>();
		var keysY = new List<Keyframe>();
		var keysA = new List<Keyframe>();
		Action<float, Vector2, float> SetKey_PosAlpha = (time, pos, alpha) =>
		{
			keysX.Add(new Keyframe(time, pos.x));
			keysY.Add(new Keyframe(time, pos.y));
			keysA.Add(new Keyframe(time, alpha));
		};
		Action<float, Vector2> SetKey_Pos = (time, pos) =>
		{
			keysX.Add(new Keyframe(time, pos.x));
			keysY.Add(new Keyframe(time, pos.y));
		};
		Action<float, float> SetKey_Alpha = (time, alpha) =>
		{
			keysA.Add(new Keyframe(time, alpha));
		};

		float maxTime = 0f;
		Vector2 pos = CalcPos(dragPosList[0]);
		// Fade in at the first point over 1/3 s, move 0.25 s per point, then fade out over 1/3 s
		// and hold for another 1/3 s; three points give keys at 0, 0.33, 0.58, 0.83, 1.17 and 1.5
		// s. Alpha keys keep zero tangents.
		SetKey_PosAlpha(maxTime, pos, 0f);
		maxTime += 1f/3f;
		SetKey_PosAlpha(maxTime, pos, 1f);
		for (int i = 1; i < dragPosList.Length - 1; i++)
		{
			maxTime += 0.25f;
			SetKey_Pos(maxTime, CalcPos(dragPosList[i]));
		}
		maxTime += 0.25f;
		SetKey_PosAlpha(maxTime, CalcPos(dragPosList[dragPosList.Length - 1]), 1f);
		maxTime += 1f/3f;
		SetKey_Alpha(maxTime, 0f);
		maxTime += 1f/3f;
		SetKey_Alpha(maxTime, 0f);

		// 傾きを直線的に設定
		SetFlatTangents(keysX);
		SetFlatTangents(keysY);

		OptimizeFlatKeys(keysX);
		OptimizeFlatKeys(keysY);

		stickAnimCurveX = new AnimationCurve(keysX.ToArray());
		stickAnimCurveY = new AnimationCurve(keysY.ToArray());
		stickAnimCurveAlpha = new AnimationCurve(keysA.ToArray());
		stickAnimTimeMax = maxTime;
	}

	/**
	 * 初めに呼ばれるメソッドです. 
	 */
	void Awake()
	{
		// Path-based limits and the stick run only when this is true.
		isEnableStickAnim = (dragPosList.Length >= 3)
			&& (stickTrans != null) && (stickWidget != null)
			;
		if (isEnableStickAnim)
		{
			MakeStickAnimCurve();
		}
	}

	/**
	 * [Awake]の後に呼ばれるメソッドです.
	 * すべての[Start]メソッドの前に実行されます.
	 */
	void Start()
	{
		if (stickTrans != null)
		{
			stickTrans.gameObject.SetActive(isEnableStickAnim);
		}
	}

	void OnEnable()
	{
		// Each time the step is shown, the stick animation starts again from the beginning.
		stickAnimTime = 0f;
	}

	/**
	 * [Update]メソッドに相当します.
	 * ロジックを記述するのが適切です.
	 */
	void Update()
	{
		if (isEnableStickAnim)
		{
			UpdateStickAnim();
		}
	}

	void UpdateStickAnim()
	{
		{
			var pos = stickTrans.localPosition;
			var oldPos = pos;
			pos.x = stickAnimCurveX.Evaluate(stickAnimTime);
			pos.y = stickAnimCurveY.Evaluate(stickAnimTime);
			if (pos != oldPos)
			{
				stickTrans.localPosition = pos;
			}
		}
		{
			var alpha = stickWidget.alpha;
			var oldAlpha = alpha;
			alpha = stickAnimCurveAlpha.Evaluate(stickAnimTime);
			if (alpha != oldAlpha)
			{
				stickWidget.alpha = alpha;
			}
		}
		stickAnimTime += Time.deltaTime;
		if (stickAnimTime >= stickAnimTimeMax)
		{
			// Subtracting the length keeps the overshoot: with a 1.5 s length, 1.52 becomes 0.02.
			stickAnimTime -= stickAnimTimeMax;
		}
	}
}
