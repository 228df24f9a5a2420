/*
 * A leaf clear condition, met once the star count the board gives for its current score reaches
 * the target. Its id is -1, and ScoreToStar's second argument is passed as it stands.
 */
using System.Collections.Generic;

/// <summary>
/// 目標の星の数に届いたか
/// </summary>
public class TargetStar : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	public TargetStar( DralaVanPaz paz, int star )
	{
		this.paz = paz;
		this.targetNum = star;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return -1; }
	}

	public override int progress
	{
		get { return paz.ScoreToStar(paz.GetScore(), true); }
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
		return "Star>=" + targetNum;
	}
}
