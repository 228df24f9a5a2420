using UnityEngine;
/// <summary>
/// トークエンジンの一文の基底クラス。
/// この一文が表示されるなどの挙動を実装してください
/// </summary>
public abstract class TalkLineBase : MonoBehaviour {
    /// <summary>
    /// トークエンジンがこの一文の高さに依存するFlexibleSize
    /// の値に使うので、オバーライドして実装。
    /// </summary>
    /// <returns>文章の上面</returns>
    public abstract float GetTop();
    /// <summary>
    /// トークエンジン: <see cref="GetTop"/> と同じく。
    /// </summary>
    /// <returns>文章の下面</returns>
    public abstract float GetBottom();

    /// <summary>
    /// Each subclass returns the display time of this line. Like GetTop and GetBottom, it is read
    /// by the talk engine, so keep its unit the same across subclasses.
    /// </summary>
    public abstract float GetDispTime();
    /// <summary>
    /// トークエンジンが自動スクロールに使う。
    /// 文章の高さを返すように実装。
    /// </summary>
    /// <returns>文章の高さ</returns>
    public abstract float GetHeight();
    /// <summary>
    /// 一文が表示されるときに呼ばれる(たぶん)。
    /// 文章が表示するときの処理を実装しているメソッド。
    /// </summary>
    public abstract void Show();
    /// <summary>
    /// 一文が消えるときに呼ばれる(いつかはわからない)
    /// 文章が非表示になるときの処理を実装しているメソッド。
    /// 直接gameObject.setActiveなどをしてはいけない
    /// </summary>
    public abstract void Close();
    /// <summary>
    /// 次の一文への移動選択をして、
    /// 文章の表示アニメーションが終わってない状態でスキップした時に呼ばれる
    /// </summary>
    public abstract void OnSkipAnim();
}
