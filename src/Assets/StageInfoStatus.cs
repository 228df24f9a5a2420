public class StageInfoStatus
{
	public struct CompleteStatus
	{
		public int completeID;
		public int completeParam1;
		public int completeParam2;
		public int completeSecret;
	}

	public enum CompleteId
	{
		AllDelete = 0,
		XLengthYCount = 1,
		XScore = 2,
		XAnimalYCount = 3,
		XEatYCount = 4,
		XColorYCount = 6,
		AnyEatXCount = 12,
		AnyPanelXCount = 14,
	}

	public StageInfoStatus(Data.Data_stageInfo stageInfo, Data.Data_getAreaInfo areaInfo, string mainImagePath)
	{
		stageID = stageInfo.stage_id;
		stageRestric = stageInfo.stage_restrict;
		stageRestricCount = stageInfo.stage_restrict_count;
		starScore = new int[]{stageInfo.star_1_score,stageInfo.star_2_score,stageInfo.star_3_score};
		clearStatus = areaInfo.clear_cd;
		highScore = areaInfo.highscore;
		chipRatio = stageInfo.chip_ratio;
		isBoardExchange = stageInfo.board_exchange == 0 ? false : true;
		isEnableFever = stageInfo.fever_flag == 0 ? false : true;
		isEnableSpark = stageInfo.spark_flag == 0 ? false : true;
		canContinue = stageInfo.continue_possible.continue_flag == 0 ? false : true;
		bgmNo = stageInfo.bgm_no;
		continueCubeNum = areaInfo.continue_cube;
		isExistStory = areaInfo.story_exist == 0 ? false : true;
		continueParam = stageInfo.continue_possible.continue_param;
		possibleItemList = stageInfo.possible_item_list;
		checkMateType = stageInfo.check_mate_type;
		stageStar = areaInfo.stageStar;
		possibleItemList = stageInfo.possible_item_list;
		this.mainImagePath = mainImagePath;

		completeStatus = new CompleteStatus[stageInfo.complete_list.Length];
		for (int i = 0; i < stageInfo.complete_list.Length; ++i)
		{
			completeStatus[i] = new CompleteStatus()
			{
				completeID = stageInfo.complete_list[i].complete_id,
				completeParam1 = stageInfo.complete_list[i].complete_param1,
				completeParam2 = stageInfo.complete_list[i].complete_param2,
				completeSecret = stageInfo.complete_list[i].complete_secret
			};
		}
	}

	/// <summary>
	/// ステージ番号
	/// </summary>
	public int stageID { get; set; }
	/// <summary>
	/// 制限情報
	/// </summary>
	public int stageRestric { get; set; }
	/// <summary>
	/// 制限値
	/// </summary>
	public int stageRestricCount { get; set; }
	/// <summary>
	/// 達成条件
	/// </summary>
	public CompleteStatus[] completeStatus { get; private set; }
	/// <summary>
	/// スコア配列
	/// </summary>
	public int[] starScore { get; set; }
	/// <summary>
	/// どこまでストーリーが進んでいるか
	/// </summary>
	public int clearStatus { get; set; }
	/// <summary>
	/// ハイスコア
	/// </summary>
	public int highScore { get; set; }
	/// <summary>
	/// チップの出現確率倍率
	/// </summary>
	public float chipRatio { get; set; }
	/// <summary>
	/// 盤面交換できるかどうか
	/// </summary>
	public bool isBoardExchange { get; set; }
	/// <summary>
	/// ボムアイテム設置可能かどうか
	/// </summary>
	public bool isEnableFever { get; set; }
	/// <summary>
	/// スパーク設置可能かどうか
	/// </summary>
	public bool isEnableSpark { get; set; }
	/// <summary>
	/// コンティニューが設定できるかどうか
	/// </summary>
	public bool canContinue { get; set; }
	/// <summary>
	/// 出現小判数
	/// </summary>
	public int continueCubeNum { get; set; }
	/// <summary>
	/// ストーリー表示
	/// </summary>
	public bool isExistStory { get; set; }
	/// <summary>
	/// 特訓の値 masterで決まっている
	/// </summary>
	public int continueParam { get; set; }
	/// <summary>
	/// 使用可能アイテム
	/// </summary>
	public int[] possibleItemList { get; set; }

	/// <summary>
	/// 詰みチェックタイプ
	/// </summary>
	public int checkMateType { get; set; }
	/// <summary>
	/// ステージのメイン画像パス
	/// </summary>
	public string mainImagePath { get; set; }
	/// <summary>
	/// ステージで獲得した星の数
	/// </summary>
	public int stageStar { get; set; }

	/// <summary>
	/// ステージのbgmno
	/// </summary>
	public int bgmNo { get; set; }
}
