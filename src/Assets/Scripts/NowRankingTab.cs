using UnityEngine;

/// <summary>
/// 今週のランキングタブ
/// </summary>
public class NowRankingTab : SpaceRankingTab {

	protected override int playCd { get { return 0; } }
}
