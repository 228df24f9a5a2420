/*
 * Holds game-wide state and lookup tables as static members. These include the selected area,
 * stage and mode, restriction limits read from stageInfoStatus, panel slide speeds, and event
 * lists, along with the enums for panels, colors, animals and frames. Init builds the color,
 * animal, icon and frame-name tables. Each builder toggles: if its table already exists it is set
 * to null instead, so a second Init clears the tables and a third rebuilds them. Extension methods
 * convert AnimalId to AnimalType and read sprite sizes, and ExtractContainedAnimals finds the
 * animals a stage can show from its panel ids.
 */
using System.Collections.Generic;
using UnityEngine;
using Beldarel;

public static class Global
{
	public const string TEMP_GAME_SCOREATTACK_END_PARAM_PATH = "Temp/gsae.back";
	public const string TEMP_GAME_STORY_END_PARAM_PATH = "Temp/gse.back";

	public enum GameMode
	{
		ScoreAttack,
		Story,
		/// <summary>
		/// Normal shares Story's value 1, so the two names are interchangeable.
		/// </summary>
		Normal = Story,		// スコアアタックでない通常のゲーム
	}

	public static class PlayerPrefsKey
	{
		public static readonly string		slideSpeed				= "slideSpeed";				//パネルスライド速度
		public static readonly string		tutorialStep			= "tutorialStep";			//チュートリアルスキップ
		public static readonly string		rankingTutorialFlag		= "rankingTutorialFlag";	//ランキングチュートリアルフラグ
		public static readonly string		weekID					= "weekID";
		public static readonly string		scoreAttackOpen			= "scoreAttackOpen";		//スコアアタック開放 1:開放
		public static readonly string		openingSkip				= "opSkip";					//OPスキップ 0:決めて無い 1:スキップしない 2:スキップする
		public static readonly string		adviseLoginState		= "adviseLoginState";
		public static readonly string		noSendPushNotify		= "noSendPushNotify";
	}

	public static Global.GameMode gameMode { get; set; }
	public static Data.ScoreAttackStart.GameImage gameImage { get; set; }

	/// <summary>
	/// An absent key reads as 0, which means score attack is closed.
	/// </summary>
	public static bool IsScoreAttackOpen() { return 0 != PlayerPrefs.GetInt( PlayerPrefsKey.scoreAttackOpen, 0 ); }
	public static bool IsFirstTutorial() { return !IsScoreAttackOpen(); }

	public static int deviceCd { get { return 2; } }

	public static Data_login.ScoreattackEvent[] scoreattackEventList;

	public static bool IsOpeningScoreattackEvent()
	{
		// Both a null list and an empty list count as having no event.
		return scoreattackEventList != null && 0 < scoreattackEventList.Length;
	}

	public static Data_login.ShopEvent[] shopEventList;

	public static bool IsOpeningShopEvent()
	{
		return shopEventList != null && 0 < shopEventList.Length;
	}

    /// <summary>
    /// panelSlideSpeedValue lists four values in the same order as the first four members; LENGTH
    /// equals that count.
    /// </summary>
    public enum PanelSlideSpeed
	{
		high,
		middle,
		low,
		off,
		LENGTH
	}

	public static Global.RestrictType restrictType
	{
		get
		{
			if( stageInfoStatus != null )
			{
				// The stage's number is not the enum's value: 0 gives Turn (value 1) and 1 gives
				// Time (value 0). Any other number, or a missing stage, gives the unnamed value
				// -1.
				switch( stageInfoStatus.stageRestrict )
				{
				case 0: return Global.RestrictType.Turn;
				case 1: return Global.RestrictType.Time;
				}
			}
			return (RestrictType)( -1 );
		}
	}
	public static int selectAreaId { get; set; }
	public static int selectStageId { get; set; }
	public static AreaStatus.AreaType selectAreaType { get; set; }
	public static Global.PanelSlideSpeed panelSlideSpeed;
	public static float[] panelSlideSpeedValue = new float[]{ 0.8f, 1.2f, 1.6f, 0 };
	public static bool storyBeforeTheStartGame { get; set; }
	public static StageInfoStatus stageInfoStatus { get; set; }
	public static string spendLifeToken { get; set; }
	public static string areaBackGroundImagePath { get; set; }
	public static Data.GetStageType stageTypeData { get; set; }
	public static bool isStageRetry { get; set; }

	public enum RestrictType
	{
		Time,
		Turn,
		/// <summary>
		/// TYPE_PLAY shares Time's value 0.
		/// </summary>
		TYPE_PLAY = Time,	// プレイ時間の制限
	}

	public static float timeDanger = 10f;
	public static float timeTooDanger = 6f;
	public static float timeSuperDanger = 3f;

	public enum AnimalType
	{
		None,
		Dog,
		Cat,
		Bird,
		Rabbit,
		Hamster,
		LENGTH,
	}

	public enum AnimalId
	{
		None	=   0,
		
		Dog		= 100,
		Cat		= 200,
		Bird	= 300,
		Rabbit	= 400,
		Hamster	= 500,
	}

	public static AnimalType ToAnimalType( this AnimalId id )
	{
		// Integer division by 100: Rabbit 400 gives 4, which is AnimalType.Rabbit, and None 0
		// gives None.
		return (AnimalType)( (int)id / 100 );
	}
	
	public static List<Data_animal> animals { get; private set; }

	public enum SpecialPanel
	{
		None,
		Fall,
		LittleBomb,
		AsterriskBomb,
		AnimalBomb,
		SandGlassPanel,
		FixPanel,
		ScoreUp,
		TimePanel,
		OkawariPanel,
		ChangeColor,
		MightyPanel,
		ShuhhlePanel,
		SortPanel,
		Water,
		CageBegin,
		/// <summary>
		/// CageBegin and CageEnd mark the first and last of the consecutive run Cage1 to Cage6; the
		/// HpPanel markers do the same for HpPanel1 to HpPanel9.
		/// </summary>
		Cage1 = CageBegin,
		Cage2,
		Cage3,
		Cage4,
		Cage5,
		Cage6,
		CageEnd = Cage6,
		HpPanelBegin,
		HpPanel1 = HpPanelBegin,
		HpPanel2,
		HpPanel3,
		HpPanel4,
		HpPanel5,
		HpPanel6,
		HpPanel7,
		HpPanel8,
		HpPanel9,
		HpPanelEnd = HpPanel9,
		Spark,
		SparkWait1,
		SparkWait2,
		SparkWait3,
		LENGTH,
	}

	/// <summary>
	/// パネルが消える時のエフェクト（シーンのエフェクト配列の並び）
	/// </summary>
	public enum EffectType
	{
		Pink,
		Blue,
		Green,
		Yellow,
		Emerald,
		Orange,
		Purple,
		Soda,
		Stone,
		CageBegin,
		Cage2,
		Cage4,
		HpPink,
		HpBlue,
		HpGreen,
		HpYellow,
		HpEmerald,
		HpOrange,
		HpPurple,
	}

	/// <summary>
	/// パネルをつなげる条件（ビット）
	/// </summary>
	[System.Flags]
	public enum LineMode
	{
		/// <summary>
		/// Flag values combine, so Color | Animal equals 3.
		/// </summary>
		Color = 1,
		Animal = 2,
	}

	public enum RightTopIcon
	{
		None,
		Time,
		Turn,
		Okawari,
	}
	public static List<Data_number> numbers { get; private set; }
	public static List<Data_number> scoreNumbers{ get; private set; }
	public static List<Data_number> timeNumbers { get; private set; }
	public static List<Data_spPanel> rightTopIcons { get; private set; }

	public enum ColorId
	{
		None	=  0,
		
		Red		= 1001,
		Pink	= 1002,
		Purple	= 1003,
		Blue	= 1004,
		Emerald	= 1005,
		Green	= 1006,
		Yellow	= 1007,
		Orange	= 1008,
		/// <summary>
		/// HpRed shares Pink's value 1002.
		/// </summary>
		HpRed	= Pink,		// HPパネルの先頭色
		Special	= 1009,
		Obstacle = 1010,
		Astarisk = 1011,
		AnimalBom = 1012,
		SandGlass = 1013,
		ScoreUp = 1015,
		ChangeColor = 1016,
		Water = 1017,
	}
	
	public enum ColorType
	{
		/// <summary>
		/// None is -1 so Red is 0, and each member's value equals its slot in the colors table. For
		/// every built entry, ColorId minus 1001 gives that slot: Water 1017 gives 16.
		/// </summary>
		None = -1,
		Red,
		Pink,
		Purple,
		Blue,
		Emerald,
		Green,
		Yellow,
		Orange,
		Special,
		Obstacle,
		Astarisk,
		AnimalBom,
		SandGlass,
		FixPanel,
		ScoreUp,
		ChangeColor,
		Water,
		LENGTH,
	}
	
	public static Data_color[] colors { get; private set; }

	public enum FrameImage
	{
		None,
		Fix,
		Cage1,
		/// <summary>
		/// Cage shares Cage1's value, and HpRed shares HpPink's value.
		/// </summary>
		Cage = Cage1,
		Cage2,
		Cage3,
		Cage4,
		Cage5,
		Cage6,
		HpPink,
		HpRed = HpPink,
		HpPurple,
		HpBlue,
		HpEmerald,
		HpGreen,
		HpYellow,
		HpOrange,
	}
	
	public static Dictionary< FrameImage, string > frameImageNames { get; private set; }

	public static float timelimit
	{
		// timelimit and turnlimit both return restrictCount; restrictType tells which one applies.
		get { return restrictCount; }
	}

	public static float turnlimit
	{
		get { return restrictCount; }
	}

	public static float restrictCount
	{
		get
		{
			if( stageInfoStatus == null )
			{
				// With no stage selected the limit is 1.0.
				return 1.0f;
			}
			return stageInfoStatus.stageRestrictCount;
		}
	}
	
	public static void Init()
	{
		CreateColors();
		CreateAnimals();
		CreateRightTopIcons();
		CreateFrameImageNames();
	}

	static void CreateColors()
	{
		// A built table is cleared instead of rebuilt; see the toggle described for Init.
		if( colors != null ){ colors = null; return; }
		// There are 17 slots indexed by ColorType. Slot 13 (FixPanel) is never filled and stays
		// null.
		colors = new Data_color[17];
		colors[0] = new Data_color( ColorId.Red , "p1001_red" );
		colors[1] = new Data_color( ColorId.Pink , "panel000_0001" );
		colors[2] = new Data_color( ColorId.Purple , "panel000_0007" );
		colors[3] = new Data_color( ColorId.Blue , "panel000_0006" );
		colors[4] = new Data_color( ColorId.Emerald , "panel000_0005" );
		colors[5] = new Data_color( ColorId.Green , "panel000_0004" );
		colors[6] = new Data_color( ColorId.Yellow , "panel000_0003" );
		colors[7] = new Data_color( ColorId.Orange , "panel000_0002" );
		colors[8] = new Data_color( ColorId.Special, "panel301_0001" );
		colors[9] = new Data_color( ColorId.Obstacle , "panel201_0001" );
		colors[10] = new Data_color( ColorId.Astarisk , "panel401_0001" );
		colors[11] = new Data_color( ColorId.AnimalBom , "panel402_0001" );
		colors[12] = new Data_color( ColorId.SandGlass , "panel804_0001" );
		colors[14] = new Data_color( ColorId.ScoreUp , "panel302_0001" );
		colors[15] = new Data_color( ColorId.ChangeColor , "panel806_0001" );
		colors[16] = new Data_color( ColorId.Water , "panel701_0001" );
	}
	
	static void CreateFrameImageNames()
	{
		if( frameImageNames != null ){ frameImageNames = null; return; }
		// FrameImage.None has no entry, so reading it with the indexer throws
		// KeyNotFoundException.
		var list = new Dictionary< FrameImage, string >();
		list[FrameImage.Fix] = "panel601_0001";
		list[FrameImage.Cage1] = "panel602_0006";
		list[FrameImage.Cage2] = "panel602_0005";
		list[FrameImage.Cage3] = "panel602_0004";
		list[FrameImage.Cage4] = "panel602_0003";
		list[FrameImage.Cage5] = "panel602_0002";
		list[FrameImage.Cage6] = "panel602_0001";
		list[FrameImage.HpPink] = "panel308_0001";
		list[FrameImage.HpOrange] = "panel308_0002";
		list[FrameImage.HpYellow] = "panel308_0003";
		list[FrameImage.HpGreen] = "panel308_0004";
		list[FrameImage.HpEmerald] = "panel308_0005";
		list[FrameImage.HpBlue] = "panel308_0006";
		list[FrameImage.HpPurple] = "panel308_0007";
		frameImageNames = list;
	}
	
	static void CreateRightTopIcons()
	{
		if( rightTopIcons != null ){ rightTopIcons = null; return; }
		rightTopIcons = new List<Data_spPanel>();
		// The ids 1 to 3 equal the values of RightTopIcon Time, Turn and Okawari.
		rightTopIcons.Add( new Data_spPanel( 1 , "time" , "panel306_0001" ) );
		rightTopIcons.Add( new Data_spPanel( 2 , "turn" , "panel307_0001" ) );
		rightTopIcons.Add( new Data_spPanel( 3 , "okawari" , "panel310_0001" ) );
	}

	static void CreateAnimals()
	{
		if( animals != null ){ animals = null; return; }

		animals = new List<Data_animal>();
		// The list is in AnimalType order, so index = AnimalType - 1.
		animals.Add( new Data_animal( AnimalId.Dog, "dog", "panel101_0001", 100000, 0, 1 ) );
		animals.Add( new Data_animal( AnimalId.Cat, "cat", "panel102_0001", 100000, 0, 1 ) );
		animals.Add( new Data_animal( AnimalId.Bird, "bird", "panel103_0001", 100000, 0, 1 ) );
		animals.Add( new Data_animal( AnimalId.Rabbit, "rabbit", "panel104_0001", 100000, 0, 1 ) );
		animals.Add( new Data_animal( AnimalId.Hamster, "hamster", "panel105_0001", 100000, 0, 1 ) );
	}

	public static Data_animal GetAnimalData( AnimalType type )
	{
		// Cat (2) reads index 1. None (0) gives -1 and throws ArgumentOutOfRangeException.
		return animals[ (int)type - 1 ];
	}

	public static Data_animal GetAnimalData( int index )
	{
		return animals[ index ];
	}

	public static Data_animal GetIdToDataAnimal( AnimalId id )
	{
		// Returns null if the table was never built or was cleared, and also when no animal has
		// the id.
		if( animals == null ) { return null; }
		return animals.Find( animal => animal.id == id );
	}

	public static int GetNoToDataAnimal( AnimalId id )
	{
		// Returns -1 if the table is missing or the id is not found.
		if( animals == null ) { return -1; }
		return animals.FindIndex( animal => animal.id == id );
	}

	public static List<AnimalType> ExtractContainedAnimals( Data.GetStageType stageData )
	{
		var animals = new List<AnimalType>();

		// Types 1 to 5 are checked in order, so the result is ascending with each type at most
		// once. A panel's animal is the thousands digit of its id, so id 3001 gives 3 (Bird).
		// Appear rates count only when nonzero, while any entry in appear_list or stage_panels
		// counts.
		for( int animalIndex = 1; animalIndex < (int) AnimalType.LENGTH; animalIndex++ ) {
			bool isAdded = false;
			foreach( var appearRate in stageData.appear_rate ) {
				int animalId = ( appearRate.panel_id / 1000 ) % 10;
				if( animalId == animalIndex && appearRate.panel_rate != 0 ) {
					animals.Add( (AnimalType)animalIndex );
					isAdded = true;
					break;
				}
			}
			if( isAdded ) {
				continue;
			}

			foreach( var appearId in stageData.appear_list ) {
				int animalId = (appearId / 1000) % 10;
				if( animalId == animalIndex ) {
					animals.Add( (AnimalType)animalIndex );
					isAdded = true;
					break;
				}
			}
			if( isAdded ) {
				continue;
			}

			foreach( var stagePanel in stageData.stage_panels ) {
				int animalId = (stagePanel.panel_id / 1000) % 10;
				if( animalId == animalIndex ) {
					animals.Add( (AnimalType)animalIndex );
					isAdded = true;
					break;
				}
			}
			if( isAdded ) {
				continue;
			}
		}

		return animals;
	}

	public static Vector3 GetSpriteDefaultScale( this UISprite uiSprite )
	{
		// Uses the sprite's outer rectangle in its atlas as the natural size, with z scale 1.
		var rect = uiSprite.atlas.GetSprite( uiSprite.spriteName ).outer;
		return new Vector3( rect.width, rect.height, 1.0f );
	}

	public static Rect TransformToScreenRect( Transform transform, Camera camera )
	{
		var worldLeftTop = transform.position;
		// The y position is negated before offsetting by half the lossy scale on each side. The
		// rect size is the screen-space difference between the two projected corners.
		worldLeftTop.y *= -1.0f;
		var worldOffset = transform.lossyScale / 2.0f;
		var worldBeginPos = worldLeftTop - worldOffset;
		var worldEndPos = worldLeftTop + worldOffset;
		var screenBeginPos = camera.WorldToScreenPoint( worldBeginPos );
		var screenSize = camera.WorldToScreenPoint( worldEndPos ) - screenBeginPos;
		return new Rect(
			screenBeginPos.x,
			screenBeginPos.y,
			screenSize.x,
			screenSize.y );
	}
}
