/*
 * A leaf clear condition, met once the board's current score reaches the target score. Enumerating
 * it yields only itself.
 */
using System.Collections.Generic;

/// <summary>
/// 目標スコアに届いたか
/// </summary>
public class TargetScore : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	public TargetScore( DralaVanPaz paz, int score )
	{
		this.paz = paz;
		this.targetNum = score;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.XScore; }
	}

	public override int progress
	{
		get { return paz.GetScore(); }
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
		return "Score>=" + targetNum;
	}
}
