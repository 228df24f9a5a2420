/*
 * Draws an integer as a row of sprites: the number is formatted with format, each character picks
 * a sprite name (digits by value, symbols through FontTable offset by 10), and leading zeros and
 * commas can be hidden.
 */
using UnityEngine;

public class RankScore : MonoBehaviour
{
//=============================================================================
//	publicメンバ変数
//=============================================================================

	public UISprite[] uisScore;		//!< スコアの桁数
	public string[] spriteName;		//!< スコアデータ
	public string format;			//!< 表示形式

//=============================================================================
//	publicメンバ関数
//=============================================================================

	// スコア表示
	public void SetSpriteNumber(int num, bool zeroFlg)
	{
		// Slot i shows character i, so the formatted string needs at least uisScore.Length
		// characters.
		string str = num.ToString(format);
		for(int i = 0; i < uisScore.Length; ++i)
		{
			uisScore[i].gameObject.SetActive(true);
			if('0' <= str[i] && str[i] <= '9')
			{
				uisScore[i].spriteName = spriteName[str[i] - '0'];
			}
			else
			{
				// Characters not listed in FontTable fall back to the comma sprite.
				uisScore[i].spriteName = spriteName[10+FontTable(str[i])];
			}
		}
		// 0を非表示
		if(!zeroFlg)
		{
			// The loop stops before the last slot, so 0 formatted "000" still shows one "0".
			for(int i = 0; i < uisScore.Length-1; ++i)
			{
				if(str[i] != '0' && str[i] != ',')
				{
					break;
				}
				uisScore[i].gameObject.SetActive(false);
			}
		}
	}

//=============================================================================
//	privateメンバ関数
//=============================================================================

	// フォントテーブルからフォント番号を取得
	private int FontTable(char c)
	{
		switch(c)
		{
		case ',':	return 0;		// カンマ
		case '.':	return 1;		// 小数点
		case '+':	return 2;		// 足し算
		case '-':	return 3;		// 引き算
		case '!':	return 4;		// ビックリマーク
		case 'W':	return 5;		// W
		case '?':	return 6;		// ハテナマーク
		case '%':	return 7;		// パーセント
		case '#':	return 8;		// シャープ・井げた
		case ':':	return 9;		// コロン
		case 'S':	return 10;		// SPECIAL
		default:	return 0;
		}
	}
}
