/*
 * Static sound utility built on one hidden GameObject that CheckInstance creates on first use and
 * keeps across scenes, holding two looping BGM AudioSources and a jingle source; sound effects go
 * through NGUITools. Each BGM source's volume is its crossfade weight times the saved BGM setting,
 * the jingle duck factor and the prog factor, and UpdateVolumeBGM recomputes it whenever one of
 * these changes. Crossfades and jingle ducking run as named Piyo.Coroutine jobs that are stopped
 * before being restarted.
 */
using UnityEngine;

/// <summary>
/// サウンドクリップ再生と音量調節のユーティリティ関数.
/// </summary>
/// <remarks>
/// SEとBGMで音量設定を分離します.
/// BGMは最大2つのBGMトラックで切替時にクロスフェード出来ます.
/// ジングルはBGMの音量を下げます.
/// プログレッシブはBGMの音量のみ設定出来ます.
/// </remarks>
public class Sound {

	public enum Category {
		/// <summary>
		/// SwapBGM is 0, so the default Category plays with a crossfade.
		/// </summary>
		SwapBGM = 0, // DefaultはBGM
		BGM,
		SE
	}

	/// <summary>
	/// PlayerPrefsからBGM音量を読み込み済みかどうかです（メモリキャッシュ）.
	/// </summary>
	private static bool isLoad = false;
	/// <summary>
	/// サウンドプレーヤーを表示のないGameObjectにAddComponentします.
	/// </summary>
	private static GameObject instance;
	/// <summary>
	/// BGMトラック用のAudioSourceオブジェクトの配列です.
	/// </summary>
	private static AudioSource[] audioSources;
	/// <summary>
	/// BGMトラックの音量配列です、クロスフェードで変更するのに使います.
	/// </summary>
	private static float[] sourceVolumes;
	/// <summary>
	/// 一時的な演出用のBGM音量調節用のAudioSourceオブジェクトです.
	/// </summary>
	private static AudioSource jingleSource;
	/// <summary>
	/// 現在再生中のBGMトラックのインデックス.
	/// </summary>
	private static int activeSource;
	/// <summary>
	/// プログレッシブ演出用のBGM音量係数.
	/// </summary>
	private static float progBgmVolume = 1.0f;
	/// <summary>
	/// BGM音量の設定値（オプションで変更した後はPlayerPrefsに保存します）.
	/// </summary>
	private static float bgmVolume = 1.0f;
	/// <summary>
	/// ジングル演出用の音量調整で使う計算途中のBGM音量係数.
	/// </summary>
	private static float jingleVolume = 1.0f;

	/// <summary>
	/// ２つのBGMクリップが同じか判定します.
	/// </summary>
	private static bool CheckBGM(AudioClip a, AudioClip b) {
		// Clips match by name, and null never matches.
		return a == null || b == null ? false : a.name == b.name;
	}

	/// <summary>
	/// SEはNGUIToolsから、BGMは独自プレーヤーから再生します.
	/// </summary>
	public static void PlaySound(Category category, AudioClip clip, bool bgmCheck = true) {
		switch(category) {
		case Category.SE:
			PlaySE(clip);
			break;
		case Category.BGM:
			PlayBGM(clip, bgmCheck);
			break;
		case Category.SwapBGM:
			PlaySwapBGM(clip, bgmCheck);
			break;
		}
	}

	/// <summary>
	/// BGM音源をクロスフェードせずに再生します.
	/// </summary>
	public static void PlayBGM(AudioClip clip, bool bgmCheck = true) {
		if (CheckInstance()) {
			if (bgmCheck && CheckBGM(audioSources[activeSource].clip, clip)) {
				return;
			}
			// Only the active source changes; crossfade weights stay as they are.
			audioSources[activeSource].clip = clip;
			if (clip != null) {
				audioSources[activeSource].Play();
			} else {
				audioSources[activeSource].Stop();
			}
		}
	}

	/// <summary>
	/// BGM音源をクロスフェードしながら再生します.
	/// </summary>
	public static void PlaySwapBGM(AudioClip clip, bool bgmCheck = true, float swapTime = 0.5f) {
		if (CheckInstance()) {
			if (bgmCheck && CheckBGM(audioSources[activeSource].clip, clip)) {
				return;
			}
			int oldIndex = activeSource;
			// With two sources the index alternates 0, 1, 0.
			int newIndex = (activeSource + 1) % audioSources.Length;
			Piyo.Coroutine.Stop("swap_bgm_volume");
			// The callback keeps the two weights summing to 1 and stops the old source once its
			// weight reaches 0.
			Piyo.Coroutine.RateTime("swap_bgm_volume", 0, swapTime, rate => {
				sourceVolumes[oldIndex] = 1.0f - rate;
				sourceVolumes[newIndex] = rate;
				if (sourceVolumes[oldIndex] <= 0.0f) {
					audioSources[oldIndex].Stop();
				}
				UpdateVolumeBGM();
			});
			// The new clip becomes active at once, before the fade runs, so a later call compares
			// against it.
			activeSource = newIndex;
			AudioSource source = audioSources[activeSource];
			source.clip = clip;
			if (clip != null) {
				source.Play();
			} else {
				source.Stop();
			}
		}
	}

	/// <summary>
	/// NGUIToolsのPlaySoundをカプセル化した関数です.
	/// </summary>
	public static void PlaySE(AudioClip clip) {
		NGUITools.PlaySound(clip);
	}

	/// <summary>
	/// ジングル演出で短い音声を再生します.
	/// </summary>
	/// <remarks>
	/// ジングルを再生中はBGMの音量が抑えられます、再生が終わると元の音量に戻ります.
	/// </remarks>
	/// <param name="volumeRate">ジングル演出中に下げるBGMの音量</param>
	public static void PlayJingle(AudioClip clip, float volumeRate = 0.1f) {
		// Jingles count as sound effects: they are skipped when SE volume is 0, and SetVolume(SE)
		// sets their volume.
		if (!CheckInstance() || GetVolume(Category.SE) <= 0.0f) {
			return;
		}
		jingleSource.clip = clip;
		if (clip != null) {
			Piyo.Coroutine.Stop("play_jingle_volume");
			jingleSource.Play();
			Piyo.Coroutine.DeltaTime("play_jingle_volume", 0, deltaTime => {
				// The duck factor moves toward its target at 2 per second, so dropping from 1 to
				// the default 0.1 takes 0.45 s; the job reports true while the jingle plays or the
				// factor is below 1.
				float speed = deltaTime * 2;
				// ジングルで流れている間はBGM音量を下げる
				float v = jingleSource.isPlaying ? volumeRate : 1.0f;
				if (jingleVolume > v) {
					jingleVolume = Mathf.Max(jingleVolume - speed, v);
				} else {
					jingleVolume = Mathf.Min(jingleVolume + speed, v);
				}
				UpdateVolumeBGM();
				return jingleSource.isPlaying || jingleVolume < 1.0f;
			});
		} else {
			jingleSource.Stop();
		}
	}

	/// <summary>
	/// カテゴリ別のボリューム調節です、選択したカテゴリに適した再生アクションで鳴らしてください.
	/// </summary>
	public static void SetVolume(Category category, float volume) {
		if (category == Category.SwapBGM) {
			category = Category.BGM;
		}
		switch(category) {
		case Category.SE:
			NGUITools.soundVolume = volume;
			if (CheckInstance()) {
				jingleSource.volume = volume;
			}
			break;
		case Category.BGM:
			if (CheckInstance()) {
				// PlayerPrefs is written only on change, and isLoad is set so GetVolume keeps this
				// value instead of reloading.
				if (bgmVolume != volume) {
					isLoad = true;
					bgmVolume = volume;
					PlayerPrefs.SetFloat("Sound_BGM_Volume", volume);
				}
				UpdateVolumeBGM();
			}
			break;
		}
	}

	/// <summary>
	/// 指定したカテゴリの音量を取得します.
	/// </summary>
	public static float GetVolume(Category category) {
		if (category == Category.SwapBGM) {
			category = Category.BGM;
		}
		switch (category) {
		case Category.SE:
			return NGUITools.soundVolume;
		case Category.BGM:
			if (CheckInstance()) {
				// The stored volume is read once, defaulting to 1.
				if (!isLoad) {
					isLoad = true;
					bgmVolume = PlayerPrefs.GetFloat("Sound_BGM_Volume", 1.0f);
				}
				return bgmVolume;
			}
			break;
		}
		return 0.0f;
	}

	/// <summary>
	/// 演出用のBGMの音量を設定します、0～1範囲で現在のBGMは上限の音量になる.
	/// </summary>
	public static void SetProgVolume(Category category, float volume) {
		if (category == Category.SwapBGM) {
			category = Category.BGM;
		}
		switch (category) {
		case Category.BGM:
			if (CheckInstance()) {
				// No clamping; the value is used as a multiplier.
				progBgmVolume = volume;
				UpdateVolumeBGM();
			}
			break;
		}
	}

	/// <summary>
	/// 指定したカテゴリの演出用の音量を取得します.
	/// </summary>
	public static float GetProgVolume(Category category) {
		if (category == Category.SwapBGM) {
			category = Category.BGM;
		}
		switch (category) {
		case Category.BGM:
			return progBgmVolume;
		}
		return 1.0f;
	}

	public static float GetCurrentVolumeBGM() {
		// Excludes crossfade weights.
		return GetVolume(Category.BGM) * jingleVolume * progBgmVolume;
	}

	/// <summary>
	/// BGMの演出向けと、現在の設定内容から算出した各音量の計算を実施します.
	/// </summary>
	private static void UpdateVolumeBGM() {
		float baseVolume = GetVolume(Category.BGM);
		for (int i = 0; i < audioSources.Length; ++i) {
			// Example: weight 1, setting 0.8, duck 0.1 and prog 0.5 give 0.04.
			audioSources[i].volume = sourceVolumes[i] * baseVolume * jingleVolume * progBgmVolume;
		}
	}

	/// <summary>
	/// GameObjectの生成チェックです、BGMのAudioSourceオブジェクトは演出向けなどで調節されます.
	/// </summary>
	private static bool CheckInstance() {
		// インスタンスが未生成なら初期化する
		if (instance == null) {
			// instance is assigned first so the SetVolume and GetVolume calls below, which call
			// CheckInstance again, see it set and do not rebuild; those calls reapply the saved
			// BGM volume and push the current SE volume to the jingle source.
			instance = new GameObject("Sound_Instance");
			instance.name += "_" + instance.GetInstanceID();
			audioSources = new AudioSource[2];
			sourceVolumes = new float[audioSources.Length];
			for (int i = 0; i < audioSources.Length; ++i) {
				audioSources[i] = instance.AddComponent<AudioSource>();
				audioSources[i].loop = true;
				audioSources[i].playOnAwake = false;
				sourceVolumes[i] = 1.0f;
			}
			jingleSource = instance.AddComponent<AudioSource>();
			activeSource = 0;
			// BGMの設定音量を戻す
			SetVolume(Category.BGM, GetVolume(Category.BGM));
			// SEの設定音量を戻す
			SetVolume(Category.SE, GetVolume(Category.SE));
			// シーン遷移時に破棄しない
			Object.DontDestroyOnLoad(instance);
		}
		return instance != null;
	}
}
