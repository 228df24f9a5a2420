/*
 * A leaf clear condition, met once the board's count of deleted panels reaches the requested
 * number. Enumerating it yields only itself, so composite conditions treat it as one goal.
 */
using System.Collections.Generic;

/// <summary>
/// パネルを何枚消したか
/// </summary>
public class DeleteAnyNum : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	public DeleteAnyNum( DralaVanPaz paz, int count )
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
		get { return (int)StageInfoStatus.CompleteId.AnyPanelXCount; }
	}

	public override int progress
	{
		get { return paz.deleteAnyNum; }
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
		return "DeleteAny>=" + targetNum;
	}
}
