using System;

public class NameInputJudge
{	
	private const int CapsMargin = 32;

	// 特殊空白文字の文字コード.
	public enum SpaceQuadNum :int {
	    // 半角スペース.
		HALF_WIDTH_SPACE_NUM    = 0x0020,

	    // 全角スペース.
		FULL_WIDTH_SPACE_NUM    = 0x3000,

	    // 水平タブ.
		TAB_NUM                 = 0x0009,

	    // ノーブレークスペース.
		NOBREAK_SPACE_NUM       = 0x00a0,

	    // 半角スペース相当の幅を持つ半角スペース.
		EN_SPACE_NUM            = 0x2002,

	    // 全角スペース相当の幅を持つ半角スペース.
		EM_SPACE_NUM            = 0x2003,

	    // 全角スペースの 1/3 の幅を持つ制御単位.
		EM_ONE_TO_THREE_SPACE_NUM= 0x2004,

	    // 全角スペースの 1/4 の幅を持つ制御単位.
		EM_ONE_TO_FOUR_SPACE_NUM = 0x2005,

	    // 全角スペースの 1/5 の幅を持つ制御単位.
		EM_ONE_TO_FIVE_SPACE_NUM = 0x2009,

	    // 全角スペースの 1/6 の幅を持つ制御単位.
		EM_ONE_TO_SIX_SPACE_NUM  = 0x2006,

	    // 数字と同じ幅を持つスペース.
		FIGURE_SPACE_NUM         = 0x2007,

	    // 句読点と同じ幅を持つスペース.
		PUNCTUATION_SPACE_NUM    = 0x2008,

	    // 全角スペースの 1/5 より狭い制御単位.
		HAIR_SPACE_NUM           = 0x200A,

	    // 幅ゼロの単語区切り位置.
		NONE_WIDTH_SPACE_NUM     = 0x200B,

	    // 幅ゼロの非改行スペース.
		NONE_WIDTH_NONE_LINEFEED_SPACE_NUM = 0xFEFF
	}
	
	/// <summary>
	/// スペースのみかを判定する.
	/// </summary>
	/// <param name="text">判定する名前文字列.</param>
	/// <returns>
	/// 入力文字列がスペースのみの場合はtrueを返します。
	/// 入力文字列がスペース以外の文字を含んでいる場合はfalseを返します。
	/// </returns>
	public static bool judgeSpaceOnly( string text )
	{
		// Empty input returns true because the loop never runs; null input throws, so callers
		// check for it first.
		bool judge = false;
		char[] charArray = text.ToCharArray();
		
		// 特殊文字チェック.
		foreach( char work in charArray ){
			// 特殊文字がスペース以外なら.
			judge = false;
			// A character counts as space if it equals any SpaceQuadNum value.
			foreach(SpaceQuadNum name in Enum.GetValues(typeof(SpaceQuadNum))){
			    if(work == (int)name){
				judge = true;
					break;
				}
			}
			
			// スペースでない特殊文字があった場合に抜ける.
			if( false == judge ){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// XSS対策の為の判定を行う.
	/// </summary>
	/// <param name="text">判定する名前文字列.</param>
	/// <returns>
	/// NGでない場合はfalseを返します。
	/// 不正な文字列を含んでいる場合はtrueを返します。
	/// </returns>
	public static bool judgeXSS(ref string text)
	{
		bool judge = false;
		// 「script」タグなどの入力を半角から全角に変更する.
		if(convertScriptText(ref text, "<", "＜")){
			judge = true;
		}
		if(convertScriptText(ref text, ">", "＞")){
			judge = true;
		}
		if(convertScriptText(ref text, "[", "［")){
			judge = true;
		}
		if(convertScriptText(ref text, "]", "］")){
			judge = true;
		}
		if(convertScriptText(ref text, "(", "（")){
			judge = true;
		}
		if(convertScriptText(ref text, ")", "）")){
			judge = true;
		}
		return judge;
	}
	
	/// <summary>
	/// スクリプト系のタグが入っていないか判定する.
	/// </summary>
	/// <param name="text">チェックする文字列.</param>
	/// <param name="tagStart">検索する開始文字列.</param>
	/// <param name="tagEnd">終了文字列.</param>
	/// <returns>
	/// スクリプトが存在した場合は削除した後の文字列.
	/// </returns>
	private static string judgeScriptTag(string text, string tagStart, string tagEnd)
	{
		for(int i = 0; i < 100; i++){
			int scriptStart = text.IndexOf(tagStart);
			if(scriptStart != -1){
				int scriptEnd = text.IndexOf(tagEnd);
				if(scriptEnd != -1){
					scriptEnd = scriptEnd + tagEnd.Length;
					text = text.Remove(scriptStart, (scriptEnd - scriptStart));
				}else{
					break;
				}
			}else{
				break;
			}
		}
		return text;
	}
	
	/// <summary>
	/// スクリプト系の文字列を半角から全角に変更する.
	/// </summary>
	/// <param name="text">チェックする文字列.</param>
	/// <param name="scriptText">検索する文字列.</param>
	/// <param name="convertText">変更する文字列.</param>
	/// <returns>
	/// スクリプトが存在した場合はtrue.<br />
	/// それ以外はfalse.
	/// </returns>
	private static bool convertScriptText(ref string text, string scriptText, string convertText)
	{
		bool ret = false;
		// Replace changes every match in one pass, so the second pass exits; convertText must not
		// contain scriptText or this never ends.
		while(true){
			if(text.IndexOf(scriptText) != -1){
				text = text.Replace(scriptText, convertText);
				ret = true;
			}else{
				break;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// NGワード検出判定.
	/// @ガンバレルの入力は不可能なので除外.
	/// </summary>
	/// <param name="text">チェックする文字列</param>
	/// <returns>
	/// 含まれていた場合true.<br />
	/// それ以外はfalse.
	/// </returns>
	private static readonly string[] NGWords = {
		"＠公式",
		"@公式",
		"＠jalvirix",
		"@jalvirix",
		"＠melrolio",
		"@melrolio",
		"＠gan",
		"@gan",
		"＠頑",
		"@頑",
	};

    public static bool judgeNGWord(string text){
        foreach(string w in NGWords){
            // Ignoring case makes "@GAN" match, and any name merely containing a word such as
            // "@gang" is rejected too; width is not folded, hence both the "＠" and "@" forms are
            // listed.
            if(text.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) != -1){
                return true;
            }
        }

		return false;
	}
}
