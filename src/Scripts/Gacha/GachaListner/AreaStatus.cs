/*
 * Wraps one area's server data in read-only properties and holds the list of per-stage info for
 * that area. The constructor sizes stageStatusList by counting how many consecutive stage info
 * files exist on disk for the area. SetStageData then fills slots by index. SetUnlockFlag writes
 * the unlock state back into the wrapped data, which isUnlocked reads.
 */
using System.IO;
using static Data;

public class AreaStatus
{
	/// <summary>
	/// Cast directly from area_type_id, so any value other than 0 to 2 gives an unnamed AreaType.
	/// </summary>
	public enum AreaType
	{
		Story = 0,
		EX = 1,
		Event = 2,
	}

	private Data_getAreaList areaData;

	public AreaStatus( Data_getAreaList areaData )
	{
		this.areaData = areaData;

		// ステージ数を求める
		int resultStageNum = StageSelect.MAX_STAGE;
		const int loopNum = StageSelect.MAX_STAGE;
		for ( int stageNum = 0; stageNum < loopNum; stageNum++ ) {
			// id reads areaData, which is why areaData is assigned before this loop.
			string findPath = string.Format(StageSelect.STAGE_INFO_PATH_FORMAT, id, stageNum + 1);

			// ステージギミックファイルが0件だったらそのステージはまだ数えない
			string[] stageFiles
				= Directory.GetFileSystemEntries(DralaVanFile.GetBasePath() + "Assets/stage_info", findPath);
			if (stageFiles.Length == 0) {
				resultStageNum = stageNum;
				break;
			}
		}
		stageStatusList = new StageInfoStatus[resultStageNum];
	}

	//-------------------------------------------
	// 取得関数
	//-------------------------------------------
	public int id { get { return areaData.area_id; } }                       //エリア管理番号
	public string num { get { return areaData.area_num; } }                  //管理番号
	public string name { get { return areaData.area_name; } }                //エリア名
	public AreaType areaType { get { return (AreaType)areaData.area_type_id; } }   // エリアタイプID
	public bool isCompletedArea { get { return areaData.area_completed == 1; } }        //エリアコンプリートフラグ
	public bool isCompletedStar { get { return areaData.star_completed == 1; } }        //星3つコンプリートフラグ
	public bool isNewArea { get { return areaData.area_new == 1; } }                    //NEW表示フラグ
	public StageInfoStatus[] stageStatusList { get; private set; }    // ステージ情報リスト
	/// <summary>
	/// An area counts as unlocked when it has no lock (lock_cd 0) or has been opened (unlocked 1).
	/// </summary>
	public bool isUnlocked { get { return areaData.lock_cd == 0 || areaData.unlocked == 1; } }             // エリア開放状態フラグ
	public bool isLocked { get { return !isUnlocked; } }                                                    // エリア未開放状態フラグ
	public Data_getAreaList.Data_UnlockConditions[] unlockConditions
	{ get { return areaData.unlock_conditions; } }                   // 開放条件テーブル
	public int forceUnlockCube { get { return areaData.force_unlock_cube; } }         // 強制開放に必要なキューブ数
	public int unlockChip { get { return areaData.unlock_chip; } }                // 開放時に貰えるチップ数
	public string backGroundImagePath { get { return areaData.image_path; } } // 背景画像のパス
	public string areaButtonImagePath { get { return areaData.button_image_path; } } // エリアボタンの画像
	public int sortId { get { return areaData.sort_id; } }               // 表示順番
	public string description { get { return areaData.description; } }          // エリア詳細説明
	public string areaAppearDate { get { return areaData.area_appear_date; } }          // エリア開放日
	public string areaDisappearDate { get { return areaData.area_disappear_date; } }    // エリア終了日
	public string areaOverview { get { return areaData.area_overview; } }       // ストーリ概要
	public int difficulty { get { return areaData.difficulty_cd; } }     // 難易度
	public string clearReward { get { return areaData.clear_reward; } }        // クリア報酬
	/// <summary>
	/// stageIndex must be below the count found in the constructor, or the array write throws.
	/// </summary>
	public void SetStageData(int stageIndex, Data_stageInfo stageInfo, Data_getAreaInfo areaInfo) {
		stageStatusList[stageIndex] = new StageInfoStatus(stageInfo, areaInfo, areaData.main_image_path);
	}
	public void SetUnlockFlag(bool flag) {
		areaData.unlocked = flag ? 1 : 0;
	}
}
