/*
 * Represents one board panel: SetPanelStatus stores its special type, color and animal, derives
 * the touch, drag, delete, fixed-position and mighty flags, and then redraws it through
 * UpdateView. Awake moves the panel under DralaVanPaz.instance.panelRoot and its collider object
 * under panelRootDmy. Update then copies the panel's local position onto the collider every frame.
 * Game event callbacks start or stop the favorite-food effect according to
 * DralaVanPaz.IsFavoriteFood. Press and drag modes switch between the box and sphere colliders.
 * Awake must run before Init or SetColor, because both use the effect and sprite arrays it builds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Piyo;

public class DralaVanPanel : MonoBehaviour
{
	public const float SIZE = 90f;

	public Global.AnimalId animal { get; private set; }       // 動物タイプ
	public Global.ColorId color { get; private set; }         // 色
	public bool canDelete { get; private set; }              // 消せるか
	public bool isPositionFix { get; private set; }          // 他の動物の影響を受けない
	public bool canTouch { get; private set; }              // タッチできるか
	public bool canDrag { get; private set; }               // ドラッグできるか
	public bool isMighty { get; private set; }              // 強い動物か

	public Global.SpecialPanel specialType { get; private set; }
	/// <summary>
	/// Recomputed by DralaVanPaz.CalcPanelId from the same four values on every SetPanelStatus, so
	/// one int comparison can stand in for comparing the whole status.
	/// </summary>
	public int panelId { get; private set; }           // 軽い判定比較用

	/// <summary>
	/// Reset to -1 in both Awake and Init.
	/// </summary>
	public float selectNo { get; set; }
	public int _x { get; set; }
	public int _y { get; set; }
	public bool isFever { get; set; }
	/// <summary>
	/// Null unless specialType is ChangeColor and Global.colors holds an entry with the requested
	/// id.
	/// </summary>
	public Data_color changeColor { get; private set; }

	/// <summary>
	/// Range test that depends on the enum order: every value from CageBegin through Cage6, such as
	/// Cage3, counts as a cage.
	/// </summary>
	public bool isCage {
		get { return (int)Global.SpecialPanel.CageBegin <= (int)specialType && (int)specialType <= (int)Global.SpecialPanel.Cage6; }
	}
	/// <summary>
	/// Same range test over HpPanelBegin through HpPanel9.
	/// </summary>
	public bool isHpPanel {
		get { return (int)Global.SpecialPanel.HpPanelBegin <= (int)specialType && (int)specialType <= (int)Global.SpecialPanel.HpPanel9; }
	}


	/// <summary>
	/// Non-null exactly while a favorite-food effect instance exists; IsPlayGoodAnimalEffect only
	/// tests this field.
	/// </summary>
	GameObject m_GoodAnimalEffectObject = null;
	[SerializeField]
	Animation panelAnime;
	public GameObject goodAnimalEffectPrefab;
	[SerializeField]
	private ParticleSystem		sparkEffectPrefab;		// 超溜める待機エフェクト用プレハブ
	[SerializeField]
	private ParticleSystem		sparkWait1EffectPrefab;		// 超溜める待機エフェクト1用プレハブ
	[SerializeField]
	private ParticleSystem		sparkWait2EffectPrefab;		// 超溜める待機エフェクト2用プレハブ
	[SerializeField]
	private ParticleSystem		sparkWait3EffectPrefab;		// 超溜める待機エフェクト3用プレハブ

	/// <summary>
	/// Instantiated once in Awake and parented to the panel; UpdateView turns it on only for the
	/// Spark type.
	/// </summary>
	private ParticleSystem		m_SparkEffect;			// 超溜める待機エフェクト
	/// <summary>
	/// Index 0, 1 and 2 are turned on for SparkWait1, SparkWait2 and SparkWait3 respectively.
	/// </summary>
	private ParticleSystem[]	m_SparkWaitEffects;		// 超溜める待機エフェクト


	// キャッシュ
	private Color panelColor;

	// 再利用しないので高速化のため型付きで
	private BoxCollider boxCollider;
	private SphereCollider sphereCollider;

	// 再利用しないので高速化のため型付きで
	[SerializeField]
	private UISprite spritePanel;
	[SerializeField]
	private UISprite spriteAnimal;
	[SerializeField]
	private UISprite spriteRightTop;
	[SerializeField]
	private UISprite spriteChangeColor;
	[SerializeField]
	private UISprite spriteFrame;
	[SerializeField]
	private UISprite spriteSparkAnimal;
	/// <summary>
	/// The six sprites that SetColor tints; spriteWhite is not in the list, so its flash alpha is
	/// driven separately.
	/// </summary>
	private UISprite[] panelImages = null;
	// 再利用しないので高速化のため型付きで
	[SerializeField]
	private UILabel hpCountLabel;
	/// <summary>
	/// Multiplied by the panel tint in SetColor and UpdateView, so dimming the panel dims the HP
	/// number too.
	/// </summary>
	private Color hpCountColor; // 文字色倍加用
	public UISprite spriteWhite;
	[SerializeField]
	private GameObject panelCollider;

	public Transform myTransform { get; private set; }

	#region 初期化関連

	/// <summary>
	/// InitPanelImages runs first so that SetColor can be called any time after Awake.
	/// </summary>
	protected void Awake()
	{
		InitPanelImages();
		myTransform = transform;

		transform.parent = DralaVanPaz.instance.panelRoot;
		transform.localRotation = Quaternion.identity;
		transform.localPosition = Vector3.zero;		// あとで適切な位置にセットするので
		transform.localScale = Vector3.one;

		// The collider sits under a different root, so SetSize scaling of the panel does not
		// resize the hit area.
		panelCollider.transform.parent = DralaVanPaz.instance.panelRootDmy;
		panelCollider.transform.localRotation = Quaternion.identity;
		panelCollider.transform.localPosition = Vector3.zero;	// あとで適切な位置にセットするので
		panelCollider.transform.localScale = Vector3.one;

		boxCollider = panelCollider.GetComponent<BoxCollider>();
		sphereCollider = panelCollider.GetComponent<SphereCollider>();

		// エフェクト初期化
		var l_Effects = new List<ParticleSystem>();
		// Each panel gets its own effect instances; parenting them to myTransform makes them
		// follow and scale with the panel.
		l_Effects.Add(m_SparkEffect = Instantiate(sparkEffectPrefab) as ParticleSystem);
		m_SparkWaitEffects = new ParticleSystem[]
		{
			Instantiate(sparkWait1EffectPrefab) as ParticleSystem,
			Instantiate(sparkWait2EffectPrefab) as ParticleSystem,
			Instantiate(sparkWait3EffectPrefab) as ParticleSystem,
		};
		l_Effects.AddRange(m_SparkWaitEffects);
		foreach (var l_Effect in l_Effects)
		{
			var l_Transform = l_Effect.transform;
			l_Transform.parent = myTransform;
			l_Transform.localRotation = Quaternion.identity;
			l_Transform.localPosition = Vector3.zero;
			l_Transform.localScale = Vector3.one;
		}

		// Defaults only; SetPanelStatus overwrites the flags.
		selectNo = -1f;
		isFever = false;

		canDelete = true;
		canTouch = true;
		canDrag = true;
	}

	/// <summary>
	/// Resets the visual state before a panel is reused; Clear removes particles already emitted by
	/// the waiting effects.
	/// </summary>
	public void Init()
	{
		// 初期化
		SetColor(Color.white);	// 色
		spriteWhite.alpha = 0f;
		SetSize(1.0f);		// サイズ
		selectNo = -1f;	// 選択番号
		SetPressMode();
		isFever = false;
		foreach (var l_Effect in m_SparkWaitEffects)
		{
			l_Effect.Clear();
		}
	}

	/// <summary>
	/// Turns both colliders off so a disabled panel cannot be hit; OnEnable restores the press-mode
	/// box collider.
	/// </summary>
	void OnDisable()
	{
		boxCollider.enabled = false;
		sphereCollider.enabled = false;
	}

	void OnEnable()
	{
		// pressモードで初期化
		SetPressMode();

	}

	void Start()
	{
		panelCollider.transform.localPosition = myTransform.localPosition;
	}

	void Update()
	{
		// ドラッグ時の座標以外はmyTransformと一致するので
		panelCollider.transform.localPosition = myTransform.localPosition;
	}

	/// <summary>
	/// The collider object lives under another parent, so it is not destroyed along with the panel
	/// and must be removed here.
	/// </summary>
	void OnDestroy()
	{
		Destroy(panelCollider);
	}

	#endregion

	#region イベント

	private void Press()
	{
		// Input while paused is dropped rather than queued.
		if (DralaVanPaz.instance.isPause)
		{
			return;
		}

		DralaVanPaz.instance.Press(this);
	}

	public void PlayCageAnime()
	{
		panelAnime.Play("CageShake");
	}

	/// <summary>
	/// Stops any running scale animation first so only one drives the size. The string form of
	/// StartCoroutine allows StopCoroutine by name, and it takes a single argument, so scale and
	/// duration are packed into a Vector2.
	/// </summary>
	public void PlayScaleAnime(float targetScale, float showTime = 0.5f)
	{
		StopScaleAnime();

		StartCoroutine("ScaleAnime", new Vector2(targetScale, showTime));
	}

	private IEnumerator ScaleAnime(Vector2 param)
	{
		var l_TargetScale = param.x;
		var l_ShowTime = param.y;

		var l_StartTime = Time.time;
		var l_StartScale = GetSize();
		while (true)
		{
			yield return null;
			// Elapsed time over duration, clamped to 1; for example, with showTime 0.5 and 0.25 s
			// elapsed, rate is 0.5. easeOutElastic may overshoot, and SetSize clamps negative
			// sizes to 0.
			var l_Rate = Mathf.Min((Time.time - l_StartTime) / l_ShowTime, 1.0f);
			SetSize((l_TargetScale - l_StartScale) * Easing.easeOutElastic(l_Rate) + l_StartScale);

			if (l_Rate >= 1)
			{
				break;
			}
		}

	}

	public void StopScaleAnime()
	{
		StopCoroutine("ScaleAnime");
	}

	public void PlayColorAnime()
	{
		StartCoroutine(ColorAnime());
	}
	private IEnumerator ColorAnime()
	{
		var time = 0f;

		while (true)
		{
			// Alpha fades linearly from 1 to 0 over 0.5 s; time is clamped so the last frame sets
			// exactly 0 before the loop breaks.
			spriteWhite.alpha = (0.5f - time) / 0.5f;

			if (time >= 0.5f)
			{
				break;
			}

			time += Time.deltaTime;
			if (time > 0.5f)
			{
				time = 0.5f;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Only SparkWait types pulse; for every other type the coroutine ends immediately.
	/// </summary>
	private IEnumerator PanelAnimationCoroutine()
	{
		switch (specialType)
		{
		case Global.SpecialPanel.SparkWait1:
		case Global.SpecialPanel.SparkWait2:
		case Global.SpecialPanel.SparkWait3:

			// Starts at three quarters of the 0.5 s period, where sin(2π·0.75) = -1 gives rate 0,
			// so the pulse begins near scale 1.0 and swings between 1.0 and 1.2.
			var l_Time = 0.5f * 0.75f;
			while (true)
			{
				l_Time = (l_Time + Time.deltaTime) % 0.5f;
				var rate = l_Time / 0.5f;
				rate = Mathf.Sin(Mathf.PI * 2.0f * rate) * 0.5f + 0.5f;
				SetSize(1.0f + rate * 0.2f);

				yield return null;
			}
		}
	}

	public void PlayGoodAnimalEffect()
	{
		// Creates a new instance on each call; the callbacks below check IsPlayGoodAnimalEffect
		// first so that the tracked instance is not replaced.
		m_GoodAnimalEffectObject = Instantiate(goodAnimalEffectPrefab, transform.position, Quaternion.identity) as GameObject;
		m_GoodAnimalEffectObject.transform.parent = myTransform;
		m_GoodAnimalEffectObject.transform.localScale = Vector3.one;
	}

	public bool IsPlayGoodAnimalEffect()
	{
		return m_GoodAnimalEffectObject != null;
	}

	public void StopGoodAnimalEffect()
	{
		Destroy(m_GoodAnimalEffectObject);
		m_GoodAnimalEffectObject = null;
	}

	/// <summary>
	/// Spark objects are only deactivated; UpdateView reactivates whichever one the type needs.
	/// </summary>
	public void StopAllEffect()
	{
		if (IsPlayGoodAnimalEffect())
		{
			StopGoodAnimalEffect();
		}
		m_SparkEffect.gameObject.SetActive(false);
		foreach (var l_Effect in m_SparkWaitEffects)
		{
			l_Effect.gameObject.SetActive(false);
		}
	}

	public void GameStartCall(DralaVanPaz dralaVanPaz)
	{
		if (dralaVanPaz.IsFavoriteFood(animal, dralaVanPaz.currentFood.foodId))
		{
			PlayGoodAnimalEffect();
		}
	}

	/// <summary>
	/// Syncs the effect with the favorite state, starting it only when absent and stopping it only
	/// when present, so repeated calls change nothing.
	/// </summary>
	public void CreateAfterCall(DralaVanPaz dralaVanPaz)
	{
		if (dralaVanPaz.IsFavoriteFood(animal, dralaVanPaz.currentFood.foodId))
		{
			if (!IsPlayGoodAnimalEffect())
			{
				PlayGoodAnimalEffect();
			}
		}
		else
		{
			if (IsPlayGoodAnimalEffect())
			{
				StopGoodAnimalEffect();
			}
		}
	}

	public void EatEndCall(DralaVanPaz dralaVanPaz)
	{
		if (IsPlayGoodAnimalEffect())
		{
			StopGoodAnimalEffect();
		}
	}

	/// <summary>
	/// Same sync as CreateAfterCall, applied when the current food changes.
	/// </summary>
	public void ChangeFoodCall(DralaVanPaz dralaVanPaz)
	{
		if (dralaVanPaz.IsFavoriteFood(animal, dralaVanPaz.currentFood.foodId))
		{
			if (!IsPlayGoodAnimalEffect())
			{
				PlayGoodAnimalEffect();
			}
		}
		else
		{
			if (IsPlayGoodAnimalEffect())
			{
				StopGoodAnimalEffect();
			}
		}
	}

	public void ChangeColorCall()
	{
	}

	public void PanelBreakCall()
	{
		StopAllEffect();
		// Rewind followed by Sample applies the first animation frame before Stop, so the panel is
		// left in its unanimated pose.
		panelAnime.Rewind();
		panelAnime.Sample();
		panelAnime.Stop();
	}

	public void GameEndCall()
	{
		StopAllEffect();
	}

	#endregion

	#region 初期化系関数

	// パネル状態を設定する
	public void SetPanelStatus(Global.SpecialPanel specialType, Global.ColorId color, Global.AnimalId animal, Global.ColorId changeColor = Global.ColorId.None)
	{
		this.panelId = DralaVanPaz.CalcPanelId(specialType, color, animal, changeColor);
		this.specialType = specialType;
		this.color = color;
		this.animal = animal;
		this.changeColor = null;
		// Null entries in Global.colors are skipped, and FirstOrDefault yields null when no id
		// matches.
		if (specialType == Global.SpecialPanel.ChangeColor)
		{
			this.changeColor = Global.colors.FirstOrDefault(c =>
			{
				if (c == null)
				{
					return false;
				}
				return c.id == changeColor;
			});
		}

		// Every call first resets all flags, so no flag from the previous type carries over.
		canTouch = true;
		canDrag = true;
		canDelete = true;
		isPositionFix = false;
		isMighty = false;

		// パネルの種類によって挙動を設定
		switch (specialType)
		{
		case Global.SpecialPanel.FixPanel:

			// A FixPanel with no animal and no color is an inert block; one with the Special color
			// is mighty. Every FixPanel is fixed and undeletable.
			if (animal == Global.AnimalId.None && color == Global.ColorId.None)
			{
				canTouch = false;
				canDrag = false;
			}
			else if (color == Global.ColorId.Special)
			{
				isMighty = true;
			}

			// 固定パネルは必ず固定され、消えない
			canDelete = false;

			isPositionFix = true;
			break;

		case Global.SpecialPanel.CageBegin:
		case Global.SpecialPanel.Cage2:
		case Global.SpecialPanel.Cage3:
		case Global.SpecialPanel.Cage4:
		case Global.SpecialPanel.Cage5:
		case Global.SpecialPanel.Cage6:
			canTouch = false;
			canDrag = false;
			isPositionFix = true;
			break;

		case Global.SpecialPanel.TimePanel:
			break;

		case Global.SpecialPanel.Fall:
			canTouch = false;
			canDrag = false;
			break;

		case Global.SpecialPanel.Water:
			canTouch = false;
			canDrag = false;
			break;

		// A sand glass panel can be touched but not dragged.
		case Global.SpecialPanel.SandGlassPanel:
			canDrag = false;
			break;

		case Global.SpecialPanel.MightyPanel:
			isMighty = true;
			break;

		case Global.SpecialPanel.ScoreUp:
			isMighty = true;
			break;
		case Global.SpecialPanel.Spark:
			isPositionFix = true;
			break;
		case Global.SpecialPanel.SparkWait1:
		case Global.SpecialPanel.SparkWait2:
		case Global.SpecialPanel.SparkWait3:
			isPositionFix = true;
			break;
		}

		UpdateView();
	}

	private void UpdateView()
	{
		// The pulse coroutine is stopped here and restarted at the end, so repeated status changes
		// never stack pulses.
		StopCoroutine("PanelAnimationCoroutine");

		// 動物の画像更新
		if (animal == Global.AnimalId.None)
		{
			// 動物なし
			spriteAnimal.enabled = false;
		}
		else
		{
			spriteAnimal.enabled = true;
			spriteAnimal.spriteName = Global.animals.Find(d =>
			{
				return d.id == animal;
			}).sprite;
		}

		// 色の画像更新
		if (color == Global.ColorId.None)
		{
			// 色なし
			spritePanel.enabled = false;
		}
		else
		{
			var colorSpr = Global.colors.FirstOrDefault(d =>
			{
				if (d == null)
				{
					return false;
				}
				return d.id == color;
			});
			spritePanel.spriteName = colorSpr.sprite;
			spritePanel.enabled = true;
		}

		// 特殊アイコン更新
		switch (specialType)
		{
		case Global.SpecialPanel.TimePanel:
			spriteRightTop.enabled = true;
			// Icon ids 1 and 2 pick the time and turn icons. Any other restrict type leaves the
			// icon enabled with its previous sprite name.
			switch (Global.restrictType)
			{
			case Global.RestrictType.Time:
				spriteRightTop.spriteName = Global.rightTopIcons.Find(s =>
				{
					return s.id == 1;
				}).sprite;
				break;

			case Global.RestrictType.Turn:
				spriteRightTop.spriteName = Global.rightTopIcons.Find(s =>
				{
					return s.id == 2;
				}).sprite;
				break;
			}
			break;

		case Global.SpecialPanel.OkawariPanel:
			spriteRightTop.spriteName = Global.rightTopIcons.Find(s =>
			{
				return s.id == 3;
			}).sprite;
			spriteRightTop.enabled = true;
			break;

		default:
			spriteRightTop.enabled = false;
			break;
		}

		// 色に合わせて色変更パネルを色変更
		if (specialType == Global.SpecialPanel.ChangeColor)
		{
			// The overlay sprite name is the color sprite name with "panel000" replaced by
			// "panel814"; a name without "panel000" is used unchanged.
			spriteChangeColor.spriteName = changeColor.sprite.Replace("panel000", "panel814");
			spriteChangeColor.enabled = true;
		}
		else
		{
			spriteChangeColor.enabled = false;
		}

		// frameImage
		string frameImageName = null;
		int printNumber = 0;
		switch (specialType)
		{
		case Global.SpecialPanel.FixPanel:
			Global.frameImageNames.TryGetValue(Global.FrameImage.Fix, out frameImageName);
			break;
		case Global.SpecialPanel.CageBegin:
		case Global.SpecialPanel.Cage2:
		case Global.SpecialPanel.Cage3:
		case Global.SpecialPanel.Cage4:
		case Global.SpecialPanel.Cage5:
		case Global.SpecialPanel.Cage6:
			// The panel's offset from CageBegin selects the frame image at the same offset from
			// FrameImage.Cage.
			Global.frameImageNames.TryGetValue(Global.FrameImage.Cage + Convert.ToInt32(specialType) - (int)Global.SpecialPanel.CageBegin, out frameImageName);
			break;
		case Global.SpecialPanel.HpPanelBegin:
		case Global.SpecialPanel.HpPanel2:
		case Global.SpecialPanel.HpPanel3:
		case Global.SpecialPanel.HpPanel4:
		case Global.SpecialPanel.HpPanel5:
		case Global.SpecialPanel.HpPanel6:
		case Global.SpecialPanel.HpPanel7:
		case Global.SpecialPanel.HpPanel8:
		case Global.SpecialPanel.HpPanel9:
			// The offset of color from HpRed selects both the frame and the text color; hpColor
			// has seven entries, so only offsets 0 to 6 index it.
			var colIndex = (int)color - (int)Global.ColorId.HpRed;
			Global.frameImageNames.TryGetValue(Global.FrameImage.HpRed + colIndex, out frameImageName);

			var hpColor = new[]
			{
				new Color32(190, 50, 50, 255),
				new Color32(110, 60, 160, 255),
				new Color32(0, 80, 150, 255),
				new Color32(0, 120, 130, 255),
				new Color32(30, 110, 10, 255),
				new Color32(140, 110, 10, 255),
				new Color32(160, 90, 50, 255),
			};
			hpCountColor = hpColor[colIndex];
			hpCountLabel.color = hpCountColor * GetColor();

			// HpPanelBegin prints 1, and each later HP type prints one more.
			printNumber = (int)specialType - (int)Global.SpecialPanel.HpPanelBegin + 1;

			break;
		default:
			break;
		}
		// printNumber stays 0 for types other than HP, which hides the label.
		if (printNumber > 0)
		{
			hpCountLabel.enabled = true;
			hpCountLabel.text = string.Empty + printNumber;
		}
		else
		{
			hpCountLabel.enabled = false;
		}
		// A missing key leaves frameImageName null, which hides the frame.
		if (!string.IsNullOrEmpty(frameImageName))
		{
			spriteFrame.enabled = true;
			spriteFrame.spriteName = frameImageName;
		}
		else
		{
			spriteFrame.enabled = false;
		}

		// Every spark effect is switched off first, so at most one is on afterward.
		m_SparkEffect.gameObject.SetActive(false);
		foreach (var l_Effect in m_SparkWaitEffects)
		{
			l_Effect.gameObject.SetActive(false);
		}
		// A range test on enum order; inside it, the normal animal sprite is swapped for the spark
		// animal sprite.
		if ((int)Global.SpecialPanel.Spark <= (int)specialType && (int)specialType <= (int)Global.SpecialPanel.SparkWait3)
		{
			switch (specialType)
			{
			case Global.SpecialPanel.Spark:
				m_SparkEffect.gameObject.SetActive(true);
				break;
			case Global.SpecialPanel.SparkWait1:
				m_SparkWaitEffects[0].gameObject.SetActive(true);
				break;
			case Global.SpecialPanel.SparkWait2:
				m_SparkWaitEffects[1].gameObject.SetActive(true);
				break;
			case Global.SpecialPanel.SparkWait3:
				m_SparkWaitEffects[2].gameObject.SetActive(true);
				break;
			}

			spriteAnimal.enabled = false;
			spriteSparkAnimal.enabled = true;

			if (specialType == Global.SpecialPanel.Spark)
			{
				// The name is built from the integer animal type, with suffix _0201 for Spark and
				// _0101 for the waiting stages.
				spriteSparkAnimal.spriteName = string.Format("panel10{0}_0201", (int)(Global.ToAnimalType(animal)));
			}
			else
			{
				spriteSparkAnimal.spriteName = string.Format("panel10{0}_0101", (int)(Global.ToAnimalType(animal)));
			}
		}
		else
		{
			spriteSparkAnimal.enabled = false;
		}

		StartCoroutine("PanelAnimationCoroutine");
	}

	// サイズ設定
	public void SetSize(float size)
	{
		// Unity's overloaded bool is false once the component is destroyed, which skips writing to
		// a dead transform.
		if (this)
		{
			size = Mathf.Max(size, 0.0f);
			myTransform.localScale = new Vector3(size, size, 1.0f);
		}
	}

	// サイズ取得
	public float GetSize()
	{
		// Reads x only, because SetSize always writes the same value to x and y.
		return myTransform.localScale.x;
	}

	// カラー演出
	public void SetColor(Color col)
	{
		foreach (var panelImage in panelImages)
		{
			// Each sprite's own alpha is saved and restored, so the tint changes only RGB and
			// keeps each sprite's visibility.
			var alpha = panelImage.alpha;
			panelImage.color = col;
			panelImage.alpha = alpha;
		}
		hpCountLabel.color = hpCountColor * col;
		panelColor = col;
	}

	// カラー取得
	public Color GetColor()
	{
		return panelColor;
	}

	// ドラッグ時の何も検知しないコライダーを有効にする
	public void SetDragMode()
	{
		// Drag mode swaps the box collider for the sphere collider; SetPressMode reverses the
		// swap.
		boxCollider.enabled = false;
		sphereCollider.enabled = true;
	}

	public void SetPressMode()
	{
		boxCollider.enabled = true;
		sphereCollider.enabled = false;
	}

	private void InitPanelImages()
	{
		panelImages = new UISprite[]
		{
			spritePanel,
			spriteAnimal,
			spriteRightTop,
			spriteChangeColor,
			spriteFrame,
			spriteSparkAnimal,
		};
	}

	#endregion

	// パネルスワップ処理(ドラッグ時の入れ替えアニメーションで使用する)
	public static void Swap(DralaVanPaz paz, DralaVanPanel a, DralaVanPanel b)
	{
		// The swap exchanges status, not objects. a's values are copied before SetPanelStatus
		// overwrites them, and _x, _y, selectNo and isFever stay with each panel.
		var l_SpecialType = a.specialType;
		var l_Color = a.color;
		var l_Animal = a.animal;
		var l_ChangeColor = a.changeColor;
		a.SetPanelStatus(b.specialType, b.color, b.animal, b.changeColor != null ? b.changeColor.id : Global.ColorId.None);
		b.SetPanelStatus(l_SpecialType, l_Color, l_Animal, l_ChangeColor != null ? l_ChangeColor.id : Global.ColorId.None);

		// The animals have moved, so the favorite-food effect on both panels is re-synced with the
		// same start or stop rule as CreateAfterCall.
		Action<DralaVanPanel> l_Check = (p) =>
		{
			if (paz.IsFavoriteFood(p.animal, paz.currentFood.foodId))
			{
				if (!p.IsPlayGoodAnimalEffect())
				{
					p.PlayGoodAnimalEffect();
				}
			}
			else
			{
				if (p.IsPlayGoodAnimalEffect())
				{
					p.StopGoodAnimalEffect();
				}
			}
		};
		l_Check(a);
		l_Check(b);
	}
}
