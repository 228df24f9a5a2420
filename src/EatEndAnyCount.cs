/*
 * A leaf clear condition, met once the total number of foods eaten up, of every kind, reaches the
 * target. Enumerating it yields only itself.
 */
using System.Collections.Generic;

/// <summary>
/// 食べ物を何個食べきったか
/// </summary>
public class EatEndAnyCount : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	public EatEndAnyCount( DralaVanPaz paz, int count )
	{
		this.paz = paz;
		this.targetNum = count;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.AnyEatXCount; }
	}

	public override int progress
	{
		get { return paz.eatFoodCount.GetAllCount(); }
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
		return "EatEndAny>=" + targetNum;
	}
}
