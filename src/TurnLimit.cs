/// <summary>
/// 残りターンが無くなったか（DralaVanPaz.gameTimeがターン制では残りターン）
/// </summary>
public class TurnLimit : TimeLimit
{
	/// <summary>
	/// Behaves exactly like TimeLimit; only the type name printed by ToString differs.
	/// </summary>
	public TurnLimit( DralaVanPaz paz, float limit ) : base( paz, limit )
	{
	}
}
