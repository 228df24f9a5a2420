/// <summary>
/// シーン番号（シーンの呼び名はすべてここで番号に対応させる）
/// </summary>
public static class Scene
{
	public const int Boot = 0;
	public const int StartScreen = 1;
	public const int Title = 2;
	public const int Game = 3;
	public const int StageSelect = 4;
	public const int Ranking = 5;
	public const int Opening = 6;
	public const int Maintenance = 7;
	/// <summary>
	/// No scene uses the number 8.
	/// </summary>
	public const int Story = 9;
	public const int FirstTutorial = 10;

	/// <summary>
	/// These aliases are defined from the names above, so they always hold the same numbers.
	/// </summary>
	public const int FIRST_TUTOR = FirstTutorial;
	public const int STAGE_INFO = StageSelect;
	public const int SCORE_ATTACK_TOP = Ranking;
	public const int MESSAGE = Story;

	/// <summary>
	/// ストーリーの後に行くシーン
	/// </summary>
	public static class Resource
	{
		public const int Map = Game;					// ゲーム前のストーリーの後はゲームへ
		public const int FirstTutorialMap = FirstTutorial;
		public const int Home = StageSelect;
	}
}

/// <summary>
/// Only the title scene is given under this name.
/// </summary>
public static class SceneKind
{
	public const int Title = Scene.Title;
}

public partial class LoadingManager
{
	public static class eLevelKind
	{
		/// <summary>
		/// Select and StageSelect both give scene number 4.
		/// </summary>
		public const int Select = Scene.StageSelect;
		public const int Ranking = Scene.Ranking;
		public const int StageSelect = Scene.StageSelect;
		public const int Opening = Scene.Opening;
	}
}
