/*
 * Holds the inspector-assigned labels and UIButtonMessage components of one friend entry, the
 * panel that Friend instantiates into its grid. It carries no behaviour of its own, only
 * references.
 */
using UnityEngine;

public class FriendPanel : MonoBehaviour
{
	[SerializeField] private UILabel	lbName;				// ユーザネーム
	[SerializeField] private UILabel	lbScore;			// スコア
	[SerializeField] private UILabel	lbStage;			// ステージ
	[SerializeField] private UILabel	lbLastLogin;		// 最終ログイン日時
	[SerializeField] private UILabel	lbStatus;			// ステータス
	[SerializeField] private UIButtonMessage	uibmRequest;		// リクエスト申請、ダイアログ起動
	[SerializeField] private UIButtonMessage	uibmCancel;			// 申請キャンセル、ダイアログ起動
	[SerializeField] private UIButtonMessage	uibmDelete;			// フレンド解除、ダイアログ起動
	[SerializeField] private UIButtonMessage	uibmResponse;		// 申請に応答、返信画面
}
