/*
 * Declares helper types nested in the game's main partial class (a panel-id source interface, a
 * pause start/end interface, a panel selection record and two enums) plus two standalone value
 * pickers. RandomSelect returns values with probability proportional to their integer weights,
 * drawing from a replaceable random delegate. ListSelect returns its values in insertion order and
 * wraps around after the last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ミニおなじ　メイン
/// </summary>
public partial class DralaVanPaz : MonoBehaviour
{
	interface IAppearPanelIds
	{
		int GetNextPanelId(int x, int y, int randomType);
		int GetNextPanelId(int randomType);
	}

	/// <summary>
	/// ポーズの開始と終了を受け取ります
	/// </summary>
	public interface IPauseable : IUnityEvent
	{
		void OnPauseIn();
		void OnPauseOut();
	}

	struct PanelSelectData
	{
		public int index;
		public int selectNo;
		public DralaVanPanel panel;
	}

	enum eDangerType
	{
		Danger,
		TooDanger,
		Num,
	};

	enum ePanelDownLevel
	{
		Level0,
		Level1,
		Level2,
		Level3,
	}
}

/// <summary>
/// 重み付きで値をランダムに選択します
/// </summary>
internal class RandomSelect<T>
{
	/// <summary>
	/// Pairs are kept in insertion order; NextValue walks them in this order, so the order decides
	/// which value owns which slice of the weight range.
	/// </summary>
	List<ValueRatePair> valueRateList;
	/// <summary>
	/// Must return an int from min up to but excluding max; the default uses
	/// UnityEngine.Random.Range, whose integer form excludes max.
	/// </summary>
	public Func<int, int, int> randomMinMaxDelegate;

	public RandomSelect()
	{
		valueRateList = new List<ValueRatePair>();
		randomMinMaxDelegate = (int min, int max) => { return UnityEngine.Random.Range(min, max); };
		rateSize = 0;
	}

	/// <summary>
	/// Copies the delegate and re-adds each pair through Add, which builds rateSize up from zero.
	/// </summary>
	public RandomSelect(RandomSelect<T> src)
	{
		valueRateList = new List<ValueRatePair>(src.valueRateList.Count);
		randomMinMaxDelegate = src.randomMinMaxDelegate;
		foreach (var pair in src.valueRateList)
		{
			Add(pair.value, pair.rate);
		}
	}

	public int Count
	{
		get
		{
			return valueRateList.Count;
		}
	}

	/// <summary>
	/// 重みの合計を取得します
	/// </summary>
	public int rateSize
	{
		get;
		private set;
	}

	public void Add(T value, int rate)
	{
		// Negative weights become 0, so such a value stays in the list but is never picked.
		rate = Mathf.Max(0, rate);
		valueRateList.Add(new ValueRatePair(value, rate));
		rateSize += rate;
	}

	public void Remove(Predicate<T> match)
	{
		valueRateList.RemoveAll((ValueRatePair d) =>
		{
			if (!match(d.value))
			{
				return false;
			}
			// Keeps rateSize equal to the sum of the remaining rates.
			rateSize -= d.rate;
			return true;
		});
	}

	public T NextValue()
	{
		// Example: rates A=2, B=0, C=3 give rateSize 5; a draw of 3 leaves 1 after A, skips B, and
		// drops to -2 at C, so C is returned; draws 0 and 1 give A.
		int rand = randomMinMaxDelegate(0, rateSize);
		foreach (var pair in valueRateList)
		{
			if (pair.rate > 0)
			{
				rand -= pair.rate;
				if (rand < 0)
				{
					return pair.value;
				}
			}
		}
		// Reached when the list is empty or every rate is zero.
		return default(T);
	}

	class ValueRatePair
	{
		public T value;
		public int rate;

		public ValueRatePair(T value, int rate)
		{
			this.value = value;
			this.rate = rate;
		}
	}
}

/// <summary>
/// 登録順に値を繰り返し選択します
/// </summary>
internal class ListSelect<T>
{
	int index;
	List<T> valueList;

	public ListSelect()
	{
		valueList = new List<T>();
		index = 0;
	}

	public int Count
	{
		get
		{
			return valueList.Count;
		}
	}

	public void Add(T value)
	{
		valueList.Add(value);
	}

	public T NextValue()
	{
		if (Count <= 0)
		{
			return default(T);
		}
		T value = valueList[index];
		// Wraps to the first value after the last, e.g. with 3 values the index runs 0, 1, 2, 0.
		index = (index + 1) % Count;
		return value;
	}
}
