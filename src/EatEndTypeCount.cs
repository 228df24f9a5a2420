/*
 * A leaf clear condition, met once the foods eaten up of one food id reach the target. Enumerating
 * it yields only itself.
 */
using System.Collections.Generic;

/// <summary>
/// 指定の食べ物を何個食べきったか
/// </summary>
public class EatEndTypeCount : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;
	private int food;

	public EatEndTypeCount( DralaVanPaz paz, int food, int count )
	{
		this.paz = paz;
		this.food = food;
		this.targetNum = count;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.XEatYCount; }
	}

	public override int progress
	{
		// Only the count for this food id is read, not the total of every kind.
		get { return paz.eatFoodCount.GetCount(food); }
	}

	public override int request
	{
		get { return targetNum; }
	}

	public override bool Check()
	{
		return ( progress >= request );
	}

	public override string ToString()
	{
		return "EatEnd[" + food + "]>=" + targetNum;
	}
}
