/*
 * A composite condition met only when it holds children and every child is met. Enumerating it
 * flattens nested composites down to their leaves. Progress and request add up only the children
 * whose request is zero or more.
 */
using System.Collections.Generic;

/// <summary>
/// すべての条件を満たしたか（条件が無いなら満たさない）
/// </summary>
public class GameCheckAnd : GameCheckBase
{
	protected List<GameCheckBase> checks = new List<GameCheckBase>();

	public void AddCheck( GameCheckBase check )
	{
		checks.Add( check );
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		foreach ( GameCheckBase check in checks )
		{
			foreach ( GameCheckBase child in check )
			{
				yield return child;
			}
		}
	}

	public override int id
	{
		get { return -1; }
	}

	public override int progress
	{
		// Each child's progress is capped at its own request, so one goal passed by a wide margin
		// can't cover for another, e.g. children at 150 of 100 and 20 of 50 give 120 of 150.
		get { return Sum( c => System.Math.Min( c.progress, c.request ) ); }
	}

	public override int request
	{
		get { return Sum( c => c.request ); }
	}

	/// <summary>
	/// リクエスト系の子供の合計（居ないなら-1）
	/// </summary>
	private int Sum( System.Func<GameCheckBase, int> value )
	{
		// Starts at -1, so with no counted child the result is -1; the first counted child lifts
		// it to 0 before its value is added.
		int sum = -1;
		foreach ( GameCheckBase check in checks )
		{
			if ( check.request >= 0 )
			{
				sum = System.Math.Max( sum, 0 ) + value( check );
			}
		}
		return sum;
	}

	public override bool Check()
	{
		return checks.Count > 0 && checks.TrueForAll(c => c.Check());
	}

	public override string ToString()
	{
		return "(" + string.Join( " && ", checks.ConvertAll( c => c.ToString() ).ToArray() ) + ")";
	}
}
