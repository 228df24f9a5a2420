/*
 * A leaf clear condition that counts how many logged deletions removed at least length panels, and
 * is met when that count reaches the target.
 */
using System.Collections.Generic;

/// <summary>
/// 指定の長さ以上のラインを何回消したか
/// </summary>
public class DeleteLengthCount : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;
	private int length;

	public DeleteLengthCount( DralaVanPaz paz, int length, int count )
	{
		this.paz = paz;
		this.length = length;
		this.targetNum = count;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.XLengthYCount; }
	}

	public override int progress
	{
		// The whole log is counted again on each read, e.g. the log {3, 5, 4} with length 4 gives
		// 2.
		get { return paz.aLogPanelDeleteNum.FindAll(num => num >= length).Count; }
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
		return "DeleteLength[" + length + "]>=" + targetNum;
	}
}
