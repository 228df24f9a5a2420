/*
 * A leaf clear condition, met once the panels deleted in one colour reach the target. Enumerating
 * it yields only itself.
 */
using System.Collections.Generic;

/// <summary>
/// 指定の色のパネルを何枚消したか（色はColorId-1000）
/// </summary>
public class DeleteColorNums : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;
	private int color;

	public DeleteColorNums( DralaVanPaz paz, int color, int count )
	{
		this.paz = paz;
		this.color = color;
		this.targetNum = count;
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.XColorYCount; }
	}

	public override int progress
	{
		// color counts from 1 here, so color 1 reads deleteColorNums[0].
		get { return paz.deleteColorNums[color - 1]; }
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
		// The label shows the ColorId whose value is color plus 1000, e.g. color 2 is printed as
		// ColorId 1002.
		return "DeleteColor[" + (Global.ColorId)(color + 1000) + "]>=" + targetNum;
	}
}
