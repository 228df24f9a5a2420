/*
 * Keeps a set of key names in PlayerPrefs as one semicolon-separated string, loaded on
 * construction and written back on Dispose or finalization. IsDisp uses the set to decide whether
 * the Facebook prompt may appear. The constructor that takes a Keys value names one extra key that
 * is also checked.
 */
using System.Collections.Generic;
using UnityEngine;

//! Facebook促進状態
public class AdviseLoginFacebookState : System.IDisposable
{
    public enum Keys
    {
        NoDispShop, //! ショップ利用時に促進ダイアログを表示しない
        NoDispArea1Stage15, //! エリア１ステージ15クリア時に促進ダイアログを表示しない
        NoDispAll, //! 常に促進ダイアログを表示しない
        AdviceTo7, //! アドバイス時に促進ダイアログを表示しない
    }

    private List<string> keys;
    private Keys? dispKey; //! 表示しない設定を見るキー

    public AdviseLoginFacebookState()
    {
        Init();
    }

    public AdviseLoginFacebookState(Keys dispKey) : this()
    {
        this.dispKey = dispKey;
    }

    //! 保存された状態を読み込む
    public void Init()
    {
        string strs = PlayerPrefs.GetString(Global.PlayerPrefsKey.adviseLoginState);
        // RemoveEmptyEntries drops the empty piece after the trailing separator, so a saved
        // "NoDispShop;AdviceTo7;" reads back as two keys, and an empty string gives an empty list.
        string[] list = strs.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
        keys = new List<string>(list);
    }

    ~AdviseLoginFacebookState()
    {
        Dispose();
    }

    public void Dispose()
    {
        // Setting keys to null makes later Dispose calls and the finalizer skip saving, and the
        // key methods must not be used after that.
        if (keys != null)
        {
            PlayerPrefs.SetString(Global.PlayerPrefsKey.adviseLoginState, MakeSaveKeyStr());
            PlayerPrefs.Save();
            keys = null;
        }
    }

    //! 促進ダイアログを表示するか
    public bool IsDisp()
    {
        return !IsContainKey(Keys.NoDispAll) && !(dispKey.HasValue && IsContainKey(dispKey.Value));
    }

    public bool IsContainKey(Keys key)
    {
        return keys.Contains(key.ToString());
    }

    public void AddKey(Keys key)
    {
        if (!IsContainKey(key))
        {
            keys.Add(key.ToString());
        }
    }

    public void RemoveKey(Keys key)
    {
        keys.Remove(key.ToString());
    }

    private string MakeSaveKeyStr()
    {
        string str = string.Empty;

        for (int i = 0; i < keys.Count; ++i)
        {
            str += keys[i] + ";";
        }

        return str;
    }
}
