using UnityEngine;

/// <summary>
/// 今週のランキングタブ
/// </summary>
public class NowRankingTab : SpaceRankingTab {
}
