/*
 * Keeps one persistent component that holds sound effect, jingle and background music clips in
 * slot arrays indexed by enum value minus one. It loads the clips from asset bundle files and
 * plays them through Sound.PlaySE or its own two BGM AudioSources. Callers either load and unload
 * directly, or call RequestLoad*, which bumps a per-slot count and returns a handle whose
 * RequestUnload drops that count again. ApplyRequest then reconciles counts against loaded slots,
 * unloading unwanted clips at once and loading wanted ones one after another. Play calls on a clip
 * that is not loaded do nothing, so loading must finish before playing.
 */
using UnityEngine;
using System.Collections;

// サウンドマネージャ.
public class SoundManager : MonoBehaviour
{
	/* サウンドリソース */
	// SE
	public enum eSeResource
	{
		/// <summary>
		/// Values start at 1 and each maps to clip slot value−1 and file seNN. The unnamed values
		/// 11, 12, 94 and 98 still get a slot and a load attempt.
		/// </summary>
		Select = 1,							// 00_SE_CS : クリック音／１つ選択
		Decide,								// 01_SE_CS : クリック音／決定
		Cancel,								// 02_SE_CS : クリック音／キャンセル・戻り

		Dog,								// 22_SE_CS : 犬の声
		Cat,								// 23_SE_CS : 猫の声
		Bird,								// 24_SE_CS : 鳥の声
		Rabbit,								// 25_SE_CS : うさぎの声
		Hamster,							// 26_SE_CS : ハムスターの声

		PanelSelect,						// 00_CS_SE / パネル選択

		PanelDelete,						// 01_CS_SE / パネル削除

		/// <summary>
		/// Skips 11 and 12, so HurryUp through MedalComplete run 14 to 46.
		/// </summary>
		AllDelete = 13,						// 10_CS_SE / 全消し音
		HurryUp,							// 14_CS_SE
		TimeUp,								// 15_CS_SE
		OnFever,							// 19_CS_SE

		Ready,								// 07_CS_SE
		Start,								// 18_CS_SE

		AppearSpecia,						// 48_CS_SE : 特殊登場

		Shake,								// 48_CS_SE : シェイク
		NewRecord,							// 50_CS_SE : ニューレコード音
		Back,								// 52_CS_SE : パネルひっくり返る音
		EatEnd,								// 28_CS_SE

		AppearBomb,							// 08_CS_SE
		UseBomb,							// 09_CS_SE
		Ufo,								// 20_CS_SE

		Brilliant,							// 27_CS_SE
		PanelBack,							// 29_CS_SE

		ScoreMotion,						// 30_CS_SE : スコア花火

		Talk,								// [仕様書外] : キャラクターの声
		ShakeLight,							// [仕様書外] : 軽いシェイク
		ShakeHeavy,							// [仕様書外] : 激しいシェイク
		CanNoDamage,						// [仕様書外] : 無敵中は壊れないアイテムが壊れない
		CanOpen,							// [仕様書外] : 蓋を開ける
		Critical,							// [仕様書外] : クリティカル
		AllDeleteMini,						// [仕様書外] : 全消し(ミニ)
		Capsule,							// [仕様書外] : カプセル
		Ng,									// [仕様書外] : NG音
		UseInGameItem,						// [仕様書外] : インゲームアイテムを使用した時
		DarkMatter,							// [仕様書外] : ダークマター
		BreakWater,							// [仕様書外] : 水割る
		BreakCage,							// [仕様書外] : 檻割る

		HardPanelSelect,					// [仕様書外] : ハードパネル選択
		HardPanelDelete,					// [仕様書外] : ハードパネル削除

		Medal,								// [仕様書外] : メダル
		MedalComplete,						// [仕様書外] : メダルコンプリート

		/// <summary>
		/// PanelDelete01–13 are 47–59 and HardPanelDelete01–13 are 60–72, so the numbered sounds
		/// can be reached by adding an offset.
		/// </summary>
		PanelDelete01 = 47,					// 03_CS_SE
		PanelDelete02,
		PanelDelete03,
		PanelDelete04,
		PanelDelete05,
		PanelDelete06,
		PanelDelete07,
		PanelDelete08,
		PanelDelete09,
		PanelDelete10,
		PanelDelete11,
		PanelDelete12,
		PanelDelete13,

		HardPanelDelete01,					// 30_CS_SE
		HardPanelDelete02,
		HardPanelDelete03,
		HardPanelDelete04,
		HardPanelDelete05,
		HardPanelDelete06,
		HardPanelDelete07,
		HardPanelDelete08,
		HardPanelDelete09,
		HardPanelDelete10,
		HardPanelDelete11,
		HardPanelDelete12,
		HardPanelDelete13,

		SparkCreateConfirm,					// 16_CS_SE
		SparkCreate,						// 17_CS_SE
		SparkToWait1,						// 33_CS_SE
		SparkToWait2,						// 34_CS_SE
		SparkToWait3,						// 35_CS_SE
		SparkToWait4,						// 36_CS_SE
		SparkToWait5,						// 37_CS_SE
		SparkToWait6,						// 38_CS_SE
		SparkToWait7,						// 39_CS_SE
		SparkToWait8,						// 40_CS_SE
		Spark1,	
		Spark2,	
		Spark3,	
		Spark4,	
		Spark5,	
		Spark6,	
		Spark7,	
		Spark8,								// 41_CS_SE

		FeverGaugeUpPreview1,				// 44_CS_SE
		FeverGaugeUpPreview2,				// 45_CS_SE
		FeverGaugeUpPreview3,				// 46_CS_SE
		/// <summary>
		/// Explicit values leave 94 and 98 unnamed; FeverGaugeFlash1–6 are 99–104.
		/// </summary>
		FeverGaugeUpDecide1 = 95,			// 47_CS_SE
		FeverGaugeUpDecide2,				// 48_CS_SE
		FeverGaugeUpDecide3,				// 49_CS_SE
		FeverGaugeFlash1 = 99,				// 50_CS_SE
		FeverGaugeFlash2,
		FeverGaugeFlash3,
		FeverGaugeFlash4,
		FeverGaugeFlash5,
		FeverGaugeFlash6,

		/// <summary>
		/// FeverGetChip is 105, the highest value, which lands in the last slot of CONST_NUM_SE.
		/// </summary>
		FeverGetChip,						// 31_CS_SE
	};

	/// <summary>
	/// Must be at least the highest eSeResource value, because slot = value−1 and range checks
	/// silently reject anything past it.
	/// </summary>
	public const int CONST_NUM_SE = 105;

	// ジングル(5)
	public enum eJingleResource
	{
		/// <summary>
		/// GameOver = 3 leaves value 2 unnamed, though a slot and file jng02 still exist for it.
		/// </summary>
		GameClear = 1,						// ゲームクリア
		GameOver = 3,						// ゲームオーバー
		ItemGet,							// アイテムゲット
		LevelUp,							// レベルアップ
		/// <summary>
		/// Result reuses 1, so it shares GameClear's slot, request count and jng01 file.
		/// </summary>
		Result = 1,							// リザルト
	};

	/// <summary>
	/// Covers values 1 to 5, so LevelUp (5) uses the last slot.
	/// </summary>
	public const int CONST_NUM_JINGLE = 5;

	// BGM(7)
	public enum eBgmResource
	{
		/// <summary>
		/// Each value N loads two files, bgmNN_in and bgmNN_lp.
		/// </summary>
		Title = 1,							// UNO-BGM1
		PlayScoreAttack,					// UNO-BGM2
		PlayStoryMode,						// UNO-BGM3
		PlayFever,							// UNO-BGM4
		RankAndStage,						// RANK / STAGE SELECT
		PlayTimeStop,						// UNO-BGM5
		TitleMenu,							// UNO-BGM6
	};

	/// <summary>
	/// Also used as the distance from a piece's intro slot to its loop slot.
	/// </summary>
	public const int CONST_NUM_BGM = 7;


	// リソースパス.
	private const string CONST_PATH_BGM		= "sound/bgm/";
	/// <summary>
	/// Joined with a generated file name in the load coroutines; the existence check prefixes
	/// "Assets/" while the bundle request uses the bare path.
	/// </summary>
	private const string CONST_PATH_JINGLE	= "sound/jingle/";
	private const string CONST_PATH_SE		= "sound/se/";

	// インスタンス.
	private static SoundManager s_Instance = null;

	/// <summary>
	/// Plays the intro once, while the loop source repeats the loop clip after it.
	/// </summary>
	private AudioSource m_InBgmSource = null;									// BGM.
	private AudioSource m_LoopBgmSource = null;									// BGM.
	/// <summary>
	/// A null slot means not loaded; the IsLoaded checks test exactly this.
	/// </summary>
	private AudioClip[] m_SeClips = null;										// SEリソース.
	private AudioClip[] m_JingleClips = null;									// ジングルリソース.
	/// <summary>
	/// Sized 2 × CONST_NUM_BGM: intros in slots 0–6, loops in slots 7–13.
	/// </summary>
	private AudioClip[] m_BgmClips = null;										// BGMリソース.

	// メモリ上にロードする予約数
	private int[] m_RequestCountSE = null;
	/// <summary>
	/// Per-slot count of outstanding requests; ApplyRequest keeps a slot loaded while its count is
	/// above zero. The BGM array has one count per piece, not per clip.
	/// </summary>
	private int[] m_RequestCountJingle = null;
	private int[] m_RequestCountBGM = null;

	// 汎用ロード解放インターフェイス
	public interface ISoundHandle
	{
		/// <summary>
		/// Drops this handle's request; unloading happens only at the next ApplyRequest.
		/// </summary>
		void RequestUnload();
		void Play();
	}
	/// <summary>
	/// Type 0 is SE, 1 jingle, 2 BGM; the value is kept as a zero-based slot.
	/// </summary>
	private class SoundHandle : ISoundHandle
	{
		private System.Int32 m_Type;
		private System.Int32 m_Value;

		public SoundHandle(System.Int32 type, System.Int32 value)
		{
			m_Type = type;
			// Stored minus one so it can index the count arrays directly; Play adds the one back
			// to rebuild the enum.
			m_Value = value - 1;
		}

		public void RequestUnload()
		{
			switch(m_Type)
			{
			case 0: s_Instance.m_RequestCountSE[m_Value]--; break;
			case 1: s_Instance.m_RequestCountJingle[m_Value]--; break;
			case 2: s_Instance.m_RequestCountBGM[m_Value]--; break;
			}
			// A type of −1 matches no case, so later RequestUnload and Play calls do nothing and
			// each handle decrements at most once.
			m_Type = -1;
		}

		public void Play()
		{
			switch(m_Type)
			{
			case 0: PlaySE((eSeResource)(m_Value + 1)); break;
			case 1: PlayJINGLE((eJingleResource)(m_Value + 1)); break;
			case 2: PlayBGM((eBgmResource)(m_Value + 1)); break;
			}
		}
	}


	// Awake.
	void Awake()
	{
		// The first instance survives scene loads; later ones destroy themselves and return before
		// allocating, so static calls always reach the first.
		if( s_Instance == null )
		{
			s_Instance = this;
			DontDestroyOnLoad( this.gameObject );
		}
		else
		{
			Destroy( this.gameObject );
			return;
		}

		// サウンドデータを登録
		m_SeClips				= new AudioClip[CONST_NUM_SE];
		m_JingleClips			= new AudioClip[CONST_NUM_JINGLE];
		// Loop clips sit CONST_NUM_BGM slots after their intro, so e.g. Title's intro is slot 0
		// and its loop slot 7.
		m_BgmClips				= new AudioClip[CONST_NUM_BGM * 2];		// ループ波形分をイントロに加える

		// 音声最大値を決定
		float	currentVolume = Sound.GetCurrentVolumeBGM();

		// Two sources on one object let the intro and the loop overlap in scheduling; both start
		// at the BGM volume from Sound.GetCurrentVolumeBGM.
		m_InBgmSource			= this.gameObject.AddComponent<AudioSource>();
		m_InBgmSource.loop		= false;
		m_InBgmSource.volume	= currentVolume;
		m_LoopBgmSource			= this.gameObject.AddComponent<AudioSource>();
		m_LoopBgmSource.loop	= true;
		m_LoopBgmSource.volume	= currentVolume;

		// All request counts start at zero, so nothing is kept loaded until RequestLoad* is
		// called.
		InitRequest();
	}

	void InitRequest()
	{
		m_RequestCountSE = new int[SoundManager.CONST_NUM_SE];
		m_RequestCountJingle = new int[SoundManager.CONST_NUM_JINGLE];
		m_RequestCountBGM = new int[SoundManager.CONST_NUM_BGM];
	}


	// 汎用関数
	public static int GetRequestCount(eSeResource res) { return GetRequestCountSE(res); }
	public static int GetRequestCount(eJingleResource res) { return GetRequestCountJINGLE(res); }
	public static int GetRequestCount(eBgmResource res) { return GetRequestCountBGM(res); }

	// ロードリクエスト数
	public static int GetRequestCountSE(eSeResource res) { return s_Instance.m_RequestCountSE[(int)(res)-1]; }
	public static int GetRequestCountJINGLE(eJingleResource res) { return s_Instance.m_RequestCountJingle[(int)(res)-1]; }
	public static int GetRequestCountBGM(eBgmResource res) { return s_Instance.m_RequestCountBGM[(int)(res)-1]; }

	// ロード解放インターフェイス
	public static ISoundHandle RequestLoadSE(eSeResource res) { s_Instance.m_RequestCountSE[(int)(res)-1]++; return new SoundHandle(0, (int)res); }
	public static ISoundHandle RequestLoadJINGLE(eJingleResource res) { s_Instance.m_RequestCountJingle[(int)(res)-1]++; return new SoundHandle(1, (int)res); }
	public static ISoundHandle RequestLoadBGM(eBgmResource res) { s_Instance.m_RequestCountBGM[(int)(res)-1]++; return new SoundHandle(2, (int)res); }

	// ロードリクエストの実行
	public static YieldInstruction ApplyRequest() { return s_Instance._ApplyRequest(); }
	private YieldInstruction _ApplyRequest()
	{
		return StartCoroutine(ApplyRequestCoroutine());
	}

	IEnumerator ApplyRequestCoroutine()
	{
		// The first pass decides per slot and unloads at once; the second pass does the loads.
		bool[] loadListSE = new bool[m_RequestCountSE.Length];
		bool[] loadListJingle = new bool[m_RequestCountJingle.Length];
		bool[] loadListBGM = new bool[m_RequestCountBGM.Length];
		{
			for(int i=0;i<m_RequestCountSE.Length;i++)
			{
				eSeResource se = (eSeResource)(i+1);
				// Acts only where wanted and loaded differ: count 2 and loaded means nothing;
				// count 0 and loaded means unload; count 1 and not loaded marks a load.
				if( (m_RequestCountSE[i] > 0) != IsLoadedSE(se) )
				{
					if(m_RequestCountSE[i] > 0)
					{
						loadListSE[i] = true;
					}
					else
					{
						// Unloads run synchronously, before any load in this call starts.
						UnLoadSE(se);
					}
				}
			}
		}
		{
			for(int i=0;i<m_RequestCountJingle.Length;i++)
			{
				eJingleResource jingle = (eJingleResource)(i+1);
				if( (m_RequestCountJingle[i] > 0) != IsLoadedJINGLE(jingle) )
				{
					if(m_RequestCountJingle[i] > 0)
					{
						loadListJingle[i] = true;
					}
					else
					{
						UnLoadJINGLE(jingle);
					}
				}
			}
		}
		{
			for(int i=0;i<m_RequestCountBGM.Length;i++)
			{
				eBgmResource bgm = (eBgmResource)(i+1);
				if( (m_RequestCountBGM[i] > 0) != IsLoadedBGM(bgm) )
				{
					if(m_RequestCountBGM[i] > 0)
					{
						loadListBGM[i] = true;
					}
					else
					{
						// UnLoadBGM returns early for a piece that is playing, so it stays loaded
						// and is tried again on a later ApplyRequest.
						UnLoadBGM(bgm);
					}
				}
			}
		}
		{
			// Loads run one at a time, SE then jingles then BGM; each waits, a frame at a time,
			// until its callback clears isWait.
			for (int i = 0; i < loadListSE.Length; i++)
			{
				if (loadListSE[i])
				{
					eSeResource se = (eSeResource)(i + 1);
					var isWait = true;
					// If the clip is already loaded, the coroutine calls back before its first
					// yield, so isWait is already false and no frame passes.
					LoadSE(se, () =>
					{
						isWait = false;
					});
					while (isWait)
					{
						yield return null;
					}
				}
			}
		}
		{
			for (int i = 0; i < loadListJingle.Length; i++)
			{
				if (loadListJingle[i])
				{
					eJingleResource jingle = (eJingleResource)(i + 1);
					var isWait = true;
					LoadJINGLE(jingle, () =>
					{
						isWait = false;
					});
					while (isWait)
					{
						yield return null;
					}
				}
			}
		}
		{
			for (int i = 0; i < loadListBGM.Length; i++)
			{
				if (loadListBGM[i])
				{
					eBgmResource bgm = (eBgmResource)(i + 1);
					var isWait = true;
					LoadBGM(bgm, () =>
					{
						isWait = false;
					});
					while (isWait)
					{
						yield return null;
					}
				}
			}
		}
	}

	static bool AssertInstance()
	{
		// Returns true when there is no instance; callers bail out on true.
		if(s_Instance == null) { return true; }
		return false;
	}

	bool AssertRangeSE(int index)
	{
		// True means out of range. BGM checks against all 14 slots, not only the seven intros.
		if(index < 0 || m_SeClips.Length <= index) { return true; }
		return false;
	}

	bool AssertRangeJINGLE(int index)
	{
		if(index < 0 || m_JingleClips.Length <= index) { return true; }
		return false;
	}

	bool AssertRangeBGM(int index)
	{
		if(index < 0 || m_BgmClips.Length <= index) { return true; }
		return false;
	}


	/* 再生関連 */

	// サウンド再生.
	public static void PlaySE( eSeResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._PlaySE( sound );
	}

	private void _PlaySE( eSeResource sound )
	{
		// Enum values start at 1, so Select (1) uses slot 0.
		int index = (int)sound - 1;
		if( AssertRangeSE(index) ){ return; }

		// Playing a clip that is not loaded is a silent no-op.
		if( !IsLoadedSE( sound ) ) { return; }

		Sound.PlaySE( m_SeClips[index] );
	}

	// ジングル再生.
	public static void PlayJINGLE( eJingleResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._PlayJINGLE( sound );
	}

	private void _PlayJINGLE( eJingleResource sound )
	{
		int index = (int)sound - 1;
		if( AssertRangeJINGLE(index) ){ return; }

		if( !IsLoadedJINGLE( sound ) ) { return; }

		// Jingles go through the same Sound.PlaySE path as effects.
		Sound.PlaySE( m_JingleClips[index] );
	}

	// BGM再生.
	public static void PlayBGM( eBgmResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._PlayBGM( sound );
	}

	private void _PlayBGM( eBgmResource sound )
	{
		int index = (int)sound - 1;
		if( AssertRangeBGM(index) ){ return; }

		if( !IsLoadedBGM( sound ) ) { return; }

		// Unity's StopCoroutine(string) stops only coroutines started by name, which is why both
		// BGM coroutines are started with strings. Stopping the fade keeps it from stopping the
		// new piece.
		StopCoroutine( "StopBgmCoroutine" );
		StopCoroutine( "PlayBgmCoroutine" );

		StartCoroutine( "PlayBgmCoroutine", index );
	}

	private IEnumerator PlayBgmCoroutine( int index )
	{
		// ループ波形を付与した楽曲用リソースインデックス
		int resIndex = index + CONST_NUM_BGM;

		// E.g. RankAndStage (5) uses intro slot 4 and loop slot 11.
		m_InBgmSource.clip		= m_BgmClips[index];
		m_LoopBgmSource.clip	= m_BgmClips[resIndex];

		m_InBgmSource.Play();
		// Delaying by the intro's length starts the loop just as the intro ends.
		m_LoopBgmSource.PlayDelayed( m_InBgmSource.clip.length );

		// Runs until stopped by name, copying the current BGM volume to both sources every frame.
		while( true )
		{
			float currentVolume		= Sound.GetCurrentVolumeBGM();
			m_InBgmSource.volume	= currentVolume;
			m_LoopBgmSource.volume	= currentVolume;

			yield return null;
		}
	}


	// BGM停止.
	public static void StopBGM( float stopTime = 0.0f )
	{
		if( AssertInstance() ){ return; }
		s_Instance._StopBGM( stopTime );
	}

	private void _StopBGM( float stopTime )
	{
		// PlayBgmCoroutine must stop first, or it would reset the volume every frame and undo the
		// fade.
		StopCoroutine( "PlayBgmCoroutine" );
		StopCoroutine( "StopBgmCoroutine" );
		
		// Zero or negative stops both sources immediately.
		if( stopTime > 0.0f )
		{
			StartCoroutine( "StopBgmCoroutine" , stopTime );
		}
		else
		{
			m_InBgmSource.Stop();
			m_LoopBgmSource.Stop();		
		}
	}

	private IEnumerator StopBgmCoroutine( float stopTime )
	{
		float timeLength = stopTime;

		do
		{
			// Scales the current volume by the remaining fraction: with stopTime 2, after 0.5 s
			// the factor is 1.5/2 = 0.75. The do-while gives at least one frame at full level.
			float currentVolume		= Sound.GetCurrentVolumeBGM() * ( stopTime / timeLength );
			m_InBgmSource.volume	= currentVolume;
			m_LoopBgmSource.volume	= currentVolume;
			
			yield return null;

			stopTime -= Time.deltaTime;
		}while( stopTime > 0.0f );

		// Sources stop once the remaining time reaches zero; their clips stay assigned.
		m_InBgmSource.Stop();
		m_LoopBgmSource.Stop();
	}


	// 汎用メモリロード処理 
	public static void LoadSE(eSeResource sound, System.Action callback = null)
	{
		if( AssertInstance() ){ return; }
		// The coroutine runs on the instance; the callback is optional and fires after the load
		// attempt.
		s_Instance.StartCoroutine(s_Instance.LoadSeCoroutineAB(sound, callback));
	}
	static public void LoadJINGLE(eJingleResource sound, System.Action callback = null)
	{
		if( AssertInstance() ) { return; }
		s_Instance.StartCoroutine(s_Instance.LoadJingleCoroutineAB(sound, callback));
	}
	static public void LoadBGM(eBgmResource sound, System.Action callback = null)
	{
		if( AssertInstance() ){ return; }
		s_Instance.StartCoroutine(s_Instance.LoadBgmCoroutineAB(sound, callback));
	}

	// メモリロード処理
	private IEnumerator LoadSeCoroutineAB( eSeResource sound, System.Action callback )
	{
		int index = (int)sound - 1;
		// An out-of-range value ends without calling the callback.
		if( AssertRangeSE(index) ){ yield break; }

		// A loaded clip is not reloaded; the callback fires at once.
		if( IsLoadedSE( sound ) )
		{
			if ( callback != null ) callback();
			yield break;
		}

		var clip = (AudioClip)null;
		// E.g. Cat (5) gives "sound/se/se05.unity3d"; 105 gives se105.
		var fileName = string.Format("{0}se{1:00}.unity3d",CONST_PATH_SE,index+1);
		// A missing file leaves the slot null, but the callback still fires, so callers must check
		// IsLoadedSE to know whether it worked.
		if (DralaVanFile.Exists("Assets/" + fileName))
		{
			yield return AssetBundleManager.GetAssetBundle(fileName ,bundle =>
			{
				// A main asset that is not an AudioClip gives null here, leaving the slot empty.
				clip = bundle.mainAsset as AudioClip;
				AssetBundleManager.Unload(bundle, false);
			});
			m_SeClips[index] = clip;
		}

		if ( callback != null ) callback();
	}

	private IEnumerator LoadJingleCoroutineAB( eJingleResource sound, System.Action callback )
	{
		int index = (int)sound - 1;
		if( AssertRangeJINGLE(index) ){ yield break; }

		if( IsLoadedJINGLE( sound ) )
		{
			if ( callback != null ) callback();
			yield break;
		}

		var clip = (AudioClip)null;
		// E.g. ItemGet (4) gives "sound/jingle/jng04.unity3d".
		var fileName = string.Format("{0}jng{1:00}.unity3d",CONST_PATH_JINGLE,index+1);
		if (DralaVanFile.Exists("Assets/" + fileName))
		{
			yield return AssetBundleManager.GetAssetBundle(fileName ,bundle =>
			{
				clip = bundle.mainAsset as AudioClip;
				AssetBundleManager.Unload(bundle, false);
			});
			m_JingleClips[index] = clip;
		}

		if ( callback != null ) callback();
	}

	private IEnumerator LoadBgmCoroutineAB( eBgmResource sound, System.Action callback )
	{
		int index = (int)sound - 1;
		if( AssertRangeBGM(index) ){ yield break; }

		if( IsLoadedBGM( sound ) )
		{
			if ( callback != null ) callback();
			yield break;
		}

		// ループ波形を連結して返す
		var intro = (AudioClip)null;
		var loop = (AudioClip)null;
		// E.g. Title (1) gives bgm01_in.unity3d and bgm01_lp.unity3d.
		var fileNameIn = string.Format("{0}bgm{1:00}_in.unity3d",CONST_PATH_BGM,index+1);
		var fileNameLoop = string.Format("{0}bgm{1:00}_lp.unity3d",CONST_PATH_BGM,index+1);
		// Both files must exist; if either is absent, neither clip is loaded.
		if (DralaVanFile.Exists("Assets/" + fileNameIn) && DralaVanFile.Exists("Assets/" + fileNameLoop))
		{
			yield return AssetBundleManager.GetAssetBundle(fileNameIn ,bundle =>
			{
				intro = bundle.mainAsset as AudioClip;
				AssetBundleManager.Unload(bundle, false);
			});
			yield return AssetBundleManager.GetAssetBundle(fileNameLoop ,bundle =>
			{
				loop = bundle.mainAsset as AudioClip;
				AssetBundleManager.Unload(bundle, false);
			});
			m_BgmClips[index] = intro;
			m_BgmClips[index + CONST_NUM_BGM ] = loop;		// ループ波形インデックスは楽曲リソース最大値を加算した位置に格納
		}

		if ( callback != null ) callback();
	}

	// SEリソース解放.
	public static void UnLoadSE( eSeResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._UnLoadSE( sound );
	}

	private void _UnLoadSE( eSeResource sound )
	{
		int index = (int)sound - 1;
		if( index < 0 || m_SeClips.Length <= index ) { return; }

		if( null == m_SeClips[index] ) { return; }

		// Passing true lets DestroyImmediate destroy an asset object; nulling the slot makes
		// IsLoadedSE report false.
		DestroyImmediate( m_SeClips[index], true );
		m_SeClips[index] = null;
	}

	// ジングルリソース解放.
	public static void UnLoadJINGLE( eJingleResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._UnLoadJINGLE( sound );
	}

	private void _UnLoadJINGLE( eJingleResource sound )
	{
		int index = (int)sound - 1;
		if( index < 0 || m_JingleClips.Length <= index ) { return; }

		if( null == m_JingleClips[index] ){ return; }

		DestroyImmediate( m_JingleClips[index], true );
		m_JingleClips[index] = null;
	}

	// BGMリソース解放.
	public static void UnLoadBGM( eBgmResource sound )
	{
		if( AssertInstance() ){ return; }
		s_Instance._UnLoadBGM( sound );
	}

	private void _UnLoadBGM( eBgmResource sound )
	{
		int index = (int)sound - 1;
		if( index < 0 || m_BgmClips.Length <= index ) { return; }

		// Only the intro slot is checked; its loop slot is handled with it below.
		if( null == m_BgmClips[index] ){ return; }

		// ループ波形を付与した楽曲用リソースインデックス
		int resIndex = index + CONST_NUM_BGM;

		// 再生中?
		if( IsPlayingBGM( sound ) ) { return; }

		// Reached only when the piece is not playing; intro and loop are destroyed together so
		// their slots never diverge.
		DestroyImmediate( m_BgmClips[index],	true );
		DestroyImmediate( m_BgmClips[resIndex],	true );
		m_BgmClips[index]		= null;
		m_BgmClips[resIndex]	= null;
	}

	// リソースされている音楽を全て消す
	public static void AllUnloadResources()
	{
		if( AssertInstance() ){ return; }
		s_Instance._AllUnloadResources();
	}

	/// <summary>
	/// Request counts are left as they are, so a later ApplyRequest reloads anything still
	/// requested; a playing BGM piece is skipped by _UnLoadBGM and stays loaded.
	/// </summary>
	private void _AllUnloadResources()
	{
		// SE
		for(int i = 0; i < CONST_NUM_SE; i++)
		{
			eSeResource se = (eSeResource)(i+1);
			if( IsLoadedSE(se) )
			{
				_UnLoadSE(se);
			}
		}

		// JINGLE
		for(int i = 0;i < CONST_NUM_JINGLE;i++)
		{
			eJingleResource jingle = (eJingleResource)(i+1);
			if( IsLoadedJINGLE(jingle) )
			{
				_UnLoadJINGLE(jingle);
			}
		}

		// BGM
		for(int i = 0;i < CONST_NUM_BGM;i++)
		{
			eBgmResource bgm = (eBgmResource)(i+1);
			if( IsLoadedBGM(bgm) )
			{
				_UnLoadBGM(bgm);
			}
		}
	}

	// SE読み込み済チェック.
	public static bool IsLoadedSE( eSeResource sound )
	{
		if( AssertInstance() ){ return false; }
		return s_Instance._IsLoadedSE( sound );
	}

	private bool _IsLoadedSE( eSeResource sound )
	{
		int index = (int)sound - 1;
		if( AssertRangeSE(index) ) { return false; }

		return ( null != m_SeClips[index] );
	}

	// ジングル読み込み済チェック.
	public static bool IsLoadedJINGLE( eJingleResource sound )
	{
		if( AssertInstance() ){ return false; }
		return s_Instance._IsLoadedJINGLE( sound );
	}

	private bool _IsLoadedJINGLE( eJingleResource sound )
	{
		int index = (int)sound - 1;
		if( AssertRangeJINGLE(index) ) { return false; }

		return ( null != m_JingleClips[index] );
	}

	// BGM読み込み済チェック.
	public static bool IsLoadedBGM( eBgmResource sound )
	{
		if( AssertInstance() ){ return false; }
		return s_Instance._IsLoadedBGM( sound );
	}

	private bool _IsLoadedBGM( eBgmResource sound )
	{
		int index = (int)sound - 1;
		if( AssertRangeBGM(index) ) { return false; }

		// Only the intro slot decides whether a piece counts as loaded.
		return ( null != m_BgmClips[index] );
	}

	// BGM再生チェック
	public static bool IsPlayingBGM( eBgmResource sound )
	{
		if( AssertInstance() ){ return false; }

		int index = (int)sound - 1;
		if( s_Instance.AssertRangeBGM(index) ){ return false; }

		// ループ波形を付与した楽曲用リソースインデックス
		int resIndex = index + CONST_NUM_BGM;

		bool isPlaying = false;

		// A source counts only while it holds this piece's clip and is playing: during the intro
		// the intro source answers, afterwards the loop source does.
		if( s_Instance.m_InBgmSource.clip == s_Instance.m_BgmClips[index] )
		{
			isPlaying = isPlaying || s_Instance.m_InBgmSource.isPlaying;
		}

		if( s_Instance.m_LoopBgmSource.clip == s_Instance.m_BgmClips[resIndex] )
		{
			isPlaying = isPlaying || s_Instance.m_LoopBgmSource.isPlaying;
		}

		return isPlaying;
	}
}
