/*
 * Keeps the same children and totals as GameCheckAnd, but is met when any child is met, and never
 * when it has no children.
 */
using System.Collections.Generic;

/// <summary>
/// どれかの条件を満たしたか
/// </summary>
public class GameCheckOr : GameCheckAnd
{
	public override bool Check()
	{
		return checks.Exists(c => c.Check());
	}

	public override string ToString()
	{
		return "(" + string.Join( " || ", checks.ConvertAll( c => c.ToString() ).ToArray() ) + ")";
	}
}
