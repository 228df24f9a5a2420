/*
 * A leaf condition met once the board's gameTime falls to zero or below. Its progress is limit
 * minus gameTime rounded up, e.g. 60 and 12.3 give 48, and its request is the limit rounded up.
 */
using System.Collections.Generic;

/// <summary>
/// 残り時間（ターン制なら残りターン）が無くなったか
/// </summary>
public class TimeLimit : GameCheckBase
{
	private DralaVanPaz paz;
	private float limit;

	public TimeLimit( DralaVanPaz paz, float limit )
	{
		this.paz = paz;
		this.limit = limit;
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
		get { return UnityEngine.Mathf.CeilToInt( limit - paz.gameTime ); }
	}

	public override int request
	{
		get { return UnityEngine.Mathf.CeilToInt( limit ); }
	}

	public override bool Check()
	{
		return ( paz.gameTime <= 0 );
	}

	public override string ToString()
	{
		return GetType().Name + "[" + limit + "]";
	}
}
