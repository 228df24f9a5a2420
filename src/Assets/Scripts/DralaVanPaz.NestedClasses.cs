/*
 * Picks and places special panels on the board, walks the staggered panel grid for cross-shaped
 * and spark-shaped selections, loads spark ranges from master JSON, and defines the small helper
 * types the board uses. The selection iterators read panels through GetPanel and yield
 * PanelSelectData, where index counts only the panels actually yielded and selectNo groups them
 * into steps. SparkSelectPanels reads sparkRangeData, so the InitSparkRangeData coroutine must
 * have finished first. The panel ID sources all implement IAppearPanelIds: StagePanelsOvers hands
 * out queued IDs per column before falling back to another source, and AppearPanelIdListRandom
 * chooses among several AppearPanelIdRandom selectors.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DralaVanPaz : MonoBehaviour
{
    /// <summary>
    /// 消した数に応じて特殊パネルを抽選し、指定位置に生成します
    /// </summary>
    /// <param name="x">配置位置X</param>
    /// <param name="y">配置位置Y</param>
    /// <param name="deleteNum">消したパネル数</param>
    /// <returns>生成したパネル</returns>
    private DralaVanPanel ChoiceCreateSpecialPanel(int x, int y, int deleteNum)
    {
        // Stays None when no setting qualifies, and None falls to the default case, so panelId 0
        // is what reaches CreatePanel.
        Global.SpecialPanel specialType = Global.SpecialPanel.None;
        // Each setting pairs by index with the delete-count threshold at the same index in
        // createSpecialPanelDeleteNumList.
        DralaVanRandomPanelSetting<Global.SpecialPanel>[] settings = new DralaVanRandomPanelSetting<Global.SpecialPanel>[] { comboBonusPanelSetting1, comboBonusPanelSetting2 };

        // The loop scans from the highest index down, so a higher threshold wins. Example with
        // thresholds {5, 8}: deleteNum 9 passes at i=1 and uses setting 2, while deleteNum 6 fails
        // at i=1 and uses setting 1. Only as many pairs as the shorter array holds are checked.
        for(int i = Mathf.Min(settings.Length, createSpecialPanelDeleteNumList.Length) - 1; i >= 0; i--)
        {
            // A setting with a non-positive denominator is skipped like a missing one. The first
            // qualifying setting's Judge result is final, even if that result is None.
            if(settings[i] != null && deleteNum >= createSpecialPanelDeleteNumList[i] && settings[i].denominator > 0f)
            {
                specialType = settings[i].Judge();
                break;
            }
        }

        int panelId = 0;
        switch(specialType)
        {
            case Global.SpecialPanel.MightyPanel:
                panelId = 11090000;
                break;
            case Global.SpecialPanel.ChangeColor:
                {
                    // fromColor may be any enabled color. toColor is drawn only from the first
                    // Length-1 entries, and a clash is replaced by the last entry, which was
                    // excluded from the draw. So with distinct entries, the two colors always
                    // differ.
                    Global.ColorId fromColor = enableNormalColors[UnityEngine.Random.Range(0, enableNormalColors.Length)];
                    Global.ColorId toColor = enableNormalColors[UnityEngine.Random.Range(0, enableNormalColors.Length - 1)];
                    if(fromColor == toColor)
                    {
                        toColor = enableNormalColors[enableNormalColors.Length - 1];
                    }
                    // Only the last decimal digit of each color is used. Example: fromColor 3 and
                    // toColor 5 give 12000000 + 30000 + 5 = 12030005.
                    panelId = 12000000 + (int)fromColor % 10 * 10000 + (int)toColor % 10;
                }
                break;
            case Global.SpecialPanel.SandGlassPanel:
                panelId = 22130000;
                break;
            case Global.SpecialPanel.TimePanel:
                {
                    int color = (int)enableNormalColors[UnityEngine.Random.Range(0, enableNormalColors.Length)];
                    int animalType = (int)containedAnimals[UnityEngine.Random.Range(0, containedAnimals.Count)];
                    // Example: color 2 and animal type 3 give 13000000 + 20000 + 3000 = 13023000.
                    // The animal is drawn from containedAnimals, which must be non-empty for the
                    // index to exist.
                    panelId = 13000000 + color % 10 * 10000 + animalType * 1000;
                }
                break;
            default:
                break;
        }

        // The new panel replaces whatever panels[x, y] held. _x and _y are set so that later
        // coordinate-based lookups, such as CrossSelectPanels(startPanel), find it at this cell.
        DralaVanPanel panel = CreatePanel(panelId, false);
        panels[x, y] = panel;
        panel._x = x;
        panel._y = y;
        panel.transform.localPosition = CalcPanelPos(x, y);
        return panel;
    }

    /// <summary>
    /// タッチで使用する特殊パネルかを判定します
    /// </summary>
    /// <param name="panel">対象パネル</param>
    /// <returns>タッチで使用するならtrue</returns>
    private bool CheckTouchUseSpecialPanel(DralaVanPanel panel)
    {
        // Only ChangeColor and SandGlassPanel count as used by touch; every other type, None
        // included, returns false.
        switch(panel.specialType)
        {
            case Global.SpecialPanel.ChangeColor:
                return true;
            case Global.SpecialPanel.SandGlassPanel:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// 指定パネルから十字方向に広がるパネルを選択します
    /// </summary>
    /// <param name="startPanel">起点パネル</param>
    private IEnumerable<PanelSelectData> CrossSelectPanels(DralaVanPanel startPanel)
    {
        // Delegates using the grid coordinates stored on the panel, so they must match its cell in
        // panels.
        return CrossSelectPanels(startPanel._x, startPanel._y);
    }

    /// <summary>
    /// 指定位置から十字方向に広がるパネルを選択します
    /// </summary>
    /// <param name="x">起点位置X</param>
    /// <param name="y">起点位置Y</param>
    private IEnumerable<PanelSelectData> CrossSelectPanels(int x, int y)
    {
        // PanelSelectData is a value type here: its fields are assigned on an unassigned local.
        // Each yield therefore hands out a copy, and later increments don't change items already
        // yielded.
        PanelSelectData data;
        data.index = 0;
        data.selectNo = 0;
        data.panel = GetPanel(x, y);
        // The start cell is yielded first with selectNo 0. If it is empty, index stays 0 for the
        // first panel found in the rings.
        if(data.panel != null)
        {
            yield return data;
            data.index++;
        }

        // Columns are staggered by parity, so the diagonal row step depends on whether x is odd.
        // Odd columns round the upward step up, and even columns round the downward step up.
        float upOffsetY = x % 2 == 1 ? 0.5f : 0f;
        float downOffsetY = x % 2 == 0 ? 0.5f : 0f;

        // Rings run up to the larger board dimension. Cells where GetPanel returns null are
        // skipped without using an index.
        for(int offset = 1; offset < Mathf.Max(CONST_NUM_X, CONST_NUM_Y); offset++)
        {
            // selectNo rises once per ring even when no panel in that ring exists, so it measures
            // distance, not count.
            data.selectNo++;

            // Example with x=2, y=3: offset 1 gives tempY 3, so cells (1,3) and (3,3). Offset 2
            // gives tempY 4, so cells (0,4) and (4,4).
            int tempY = y + Mathf.FloorToInt(offset * 0.5f + upOffsetY);
            data.panel = GetPanel(x - offset, tempY);
            if(data.panel != null)
            {
                yield return data;
                data.index++;
            }
            data.panel = GetPanel(x + offset, tempY);
            if(data.panel != null)
            {
                yield return data;
                data.index++;
            }

            // Same start (2,3): offset 1 gives 3 - floor(1.0) = 2, so cells (3,2) and (1,2).
            // Offset 2 gives 3 - floor(1.5) = 2 again.
            tempY = y - Mathf.FloorToInt(offset * 0.5f + downOffsetY);
            data.panel = GetPanel(x + offset, tempY);
            if(data.panel != null)
            {
                yield return data;
                data.index++;
            }
            data.panel = GetPanel(x - offset, tempY);
            if(data.panel != null)
            {
                yield return data;
                data.index++;
            }
        }
    }

    /// <summary>
    /// スパーク範囲のマスターデータを読み込みます
    /// </summary>
    private IEnumerator InitSparkRangeData()
    {
        // Replaces any earlier table, so a rerun starts from an empty dictionary.
        sparkRangeData = new Dictionary<Global.AnimalId, List<DataSparkInfo>>();
        List<DataSparkAnimal> dataList = null;

        // The coroutine waits here; dataList is filled only inside the file callback, before the
        // loop below reads it.
        yield return DralaVanFile.Start(file =>
        {
            string text = file.LoadText(1, "Assets/master/mst_spark_range");
            List<object> list = Json.Deserialize(text) as List<object>;
            dataList = list.Select(d => new DataSparkAnimal(d)).ToList();
        });

        // This order decides which animal's list also becomes the None default.
        Global.AnimalId[] idList = new Global.AnimalId[] { Global.AnimalId.Dog, Global.AnimalId.Cat, Global.AnimalId.Bird, Global.AnimalId.Rabbit, Global.AnimalId.Hamster };
        foreach(Global.AnimalId id in idList)
        {
            // Master entries are matched by the lowercased enum name, for example Dog matches
            // "dog".
            string animalName = id.ToString().ToLower();
            DataSparkAnimal data = dataList.Find(d => d.animal == animalName);
            if(data != null)
            {
                // 最初に見つかった設定をデフォルトとして使う
                if(sparkRangeData.Count == 0)
                {
                    sparkRangeData[Global.AnimalId.None] = data.range_list;
                }
                // Animals without a matching entry get no key and fall back to the None list in
                // SparkSelectPanels.
                sparkRangeData[id] = data.range_list;
            }
        }
    }

    /// <summary>
    /// スパーク範囲に含まれるパネルを選択します
    /// </summary>
    /// <param name="startPanel">起点パネル</param>
    /// <param name="sparkLevel">スパークレベル</param>
    private IEnumerable<PanelSelectData> SparkSelectPanels(DralaVanPanel startPanel, int sparkLevel)
    {
        // The animal level comes from Global's animal data and gates which range positions apply.
        return SparkSelectPanels(startPanel.animal, startPanel._x, startPanel._y, sparkLevel, Global.GetIdToDataAnimal(startPanel.animal).level);
    }

    /// <summary>
    /// スパーク範囲に含まれるパネルを選択します
    /// </summary>
    /// <param name="animalId">動物情報</param>
    /// <param name="x">起点位置X</param>
    /// <param name="y">起点位置Y</param>
    /// <param name="sparkLevel">スパークレベル</param>
    /// <param name="animalLevel">動物のレベル</param>
    private IEnumerable<PanelSelectData> SparkSelectPanels(Global.AnimalId animalId, int x, int y, int sparkLevel, int animalLevel)
    {
        List<DataSparkInfo> infos = null;
        // An animal with no entry of its own uses the default stored under None by
        // InitSparkRangeData.
        if(!sparkRangeData.TryGetValue(animalId, out infos))
        {
            sparkRangeData.TryGetValue(Global.AnimalId.None, out infos);
        }
        // Selects the range table whose level equals sparkLevel; List.Find returns null when none
        // matches.
        DataSparkInfo info = infos.Find(i => i.level == sparkLevel);

        PanelSelectData data;
        data.index = 0;
        data.selectNo = 0;
        // Panels come out in the order the positions appear in master data, not sorted by delay.
        foreach(DataSparkPos check in info.range)
        {
            // A position unlocks once the animal level reaches its level. For example, a position
            // with level 3 is skipped for animal level 2.
            if(animalLevel < check.level)
            {
                continue;
            }

            int baseOffsetY = 0;
            // On odd columns, an odd horizontal offset lands in a column shifted half a cell, so
            // the row moves up one. Example: start x=3 with offset (1,0) gives (4, y+1), while
            // start x=2 gives (3, y).
            if(x % 2 != 0 && check.offset_x % 2 != 0)
            {
                baseOffsetY = 1;
            }

            data.panel = GetPanel(x + check.offset_x, y + check.offset_y + baseOffsetY);
            if(data.panel != null)
            {
                // The master delay becomes selectNo, so panels with equal delay form one step.
                data.selectNo = check.delay;
                yield return data;
                data.index++;
            }
        }
    }

    /// <summary>
    /// リストをシャッフルした新しいリストを返します
    /// </summary>
    /// <param name="array">元のリスト</param>
    /// <returns>シャッフル後のリスト</returns>
    private List<T> ShuffleArray<T>(List<T> array)
    {
        // Builds a new list and leaves the input untouched; an empty input gives an empty list.
        List<T> result = new List<T>();
        foreach(T item in array)
        {
            // Each item goes into one of Count+1 random slots, which yields a uniformly random
            // order.
            result.Insert(UnityEngine.Random.Range(0, result.Count + 1), item);
        }
        return result;
    }

    /// <summary>
    /// フィーバー時パネルを移動させるためのクラス
    /// </summary>
    [Serializable]
    public class FeverShortSwitch
    {
        /// <summary>本家揺れ予定のオブジェクト</summary>
        [SerializeField]
        private GameObject m_ShortObj = null;

        /// <summary>本家予約時に消すオブジェクト</summary>
        [SerializeField]
        private GameObject m_NormalObj = null;

        /// <summary>本家揺れ予定のオブジェクト</summary>
        public GameObject shortObj { get { return m_ShortObj; } }

        /// <summary>本家予約時に消すオブジェクト</summary>
        public GameObject normalObj { get { return m_NormalObj; } }
    }

    /// <summary>
    /// スパーク情報を登録するデータ
    /// </summary>
    private class ChangeSparkData
    {
        /// <summary>X Location</summary>
        public int x { get; set; }

        /// <summary>Y Location</summary>
        public int y { get; set; }

        /// <summary>動物情報</summary>
        public Global.AnimalId animal { get; set; }

        /// <summary>ぬりたい色情報</summary>
        public Global.ColorId color { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChangeSparkData()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="x">X Location</param>
        /// <param name="y">Y Location</param>
        /// <param name="animal">動物情報</param>
        /// <param name="color">ぬりたい色情報</param>
        public ChangeSparkData(int x, int y, Global.AnimalId animal, Global.ColorId color)
        {
            // The parameterless constructor leaves the coordinates 0 and both enums at their
            // default values.
            this.x = x;
            this.y = y;
            this.animal = animal;
            this.color = color;
        }
    }

    /// <summary>
    /// UneyEventを一時停止できるAnimationラッパークラス
    /// </summary>
    public class PauseableAnimation : IUnityEvent, IPauseable
    {
        /// <summary>実際の制御オブジェクト</summary>
        private Animation m_Animation;

        /// <summary>ポーズさせたもの</summary>
        private List<AnimationState> m_PauseStateList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PauseableAnimation(Animation animation)
        {
            m_Animation = animation;
            // Holds only the states this wrapper disabled, so resuming touches nothing else.
            m_PauseStateList = new List<AnimationState>();
        }

        /// <summary>
        /// Eventがもう使えないなら消すタイミングを決める用
        /// </summary>
        public bool IsRemoveEvent()
        {
            // Unity's overloaded comparison treats a destroyed Animation as null, so this also
            // reports true after destruction.
            return m_Animation == null;
        }

        /// <summary>
        /// ポーズ開始したさせたとき（ポーズ開始を一定回数連続時は一度のみ）
        /// </summary>
        public void OnPauseIn()
        {
            // Only currently enabled states are recorded and disabled. A state already off before
            // the pause stays off after OnPauseOut.
            foreach(AnimationState animationState in m_Animation)
            {
                if(animationState.enabled == true)
                {
                    m_PauseStateList.Add(animationState);
                    animationState.enabled = false;
                }
            }
        }

        /// <summary>
        /// ポーズ復帰させたとき（ポーズ復帰を一定回数連続時は一度のみ）
        /// </summary>
        public void OnPauseOut()
        {
            // Re-enables exactly the recorded states, then clears the list, so the next pause
            // records afresh.
            foreach(AnimationState animationState in m_PauseStateList)
            {
                animationState.enabled = true;
            }
            m_PauseStateList.Clear();
        }
    }

    /// <summary>
    /// パネルを消すタイミングを検出したときにイベントで投げるデータストラクチャー
    /// </summary>
    private class PanelActionData
    {
        /// <summary>タイミング</summary>
        public float time { get; set; }

        /// <summary>対象パネル</summary>
        public DralaVanPanel panel { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PanelActionData()
        {
            // none
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="panel">パネル情報</param>
        /// <param name="time">通知タイミング情報</param>
        public PanelActionData(DralaVanPanel panel, float time)
        {
            this.time = time;
            this.panel = panel;
        }
    }

    /// <summary>
    /// UneyEventを一時停止できるParticleラッパークラス
    /// </summary>
    public class PauseableEffect : IUnityEvent, IPauseable
    {
        /// <summary>実際の制御オブジェクト</summary>
        private ParticleSystem m_Particle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PauseableEffect(ParticleSystem particle)
        {
            // Stores the particle system that the pause calls below act on.
            m_Particle = particle;
        }

        /// <summary>
        /// Eventがもう使えないなら消すタイミングを決める用
        /// </summary>
        public bool IsRemoveEvent()
        {
            // As with the animation wrapper, a destroyed ParticleSystem compares equal to null.
            return m_Particle == null;
        }

        /// <summary>
        /// ポーズ開始したさせたとき（ポーズ開始を一定回数連続時は一度のみ）
        /// </summary>
        public void OnPauseIn()
        {
            // Pause freezes the particles in place instead of clearing them.
            m_Particle.Pause();
        }

        /// <summary>
        /// ポーズ復帰させたとき（ポーズ復帰を一定回数連続時は一度のみ）
        /// </summary>
        public void OnPauseOut()
        {
            // Play resumes from the paused state.
            m_Particle.Play();
        }
    }

    /// <summary>
    /// パネル削除SE遅延再生時に全部保持して置くためのデータ
    /// </summary>
    private class PlayPanelDeleteSERequestData
    {
        /// <summary>特殊タイプ</summary>
        public Global.SpecialPanel specialType;
        
        /// <summary>消える色情報</summary>
        public Global.ColorId color;
        
        /// <summary>コンボ数</summary>
        public int comboNum;
        
        /// <summary>初回再生までの待ち時間</summary>
        public float wait;
    }

    /// <summary>
    /// スパーク範囲の位置データ
    /// </summary>
    private class DataSparkPos : Data_base
    {
        /// <summary>
        /// Offsets are relative to the spark start cell. delay becomes selectNo, and level is the
        /// animal level needed before this cell joins the range.
        /// </summary>
        public int offset_x = 0;
        public int offset_y = 0;
        public int delay = 0;
        public int level = 0;

        public DataSparkPos(object obj) : base(obj)
        {
        }

        public DataSparkPos()
        {
        }

        /// <summary>
        /// Reads the four integers after base.Init; the parameterless constructor leaves all four
        /// at 0.
        /// </summary>
        public override void Init(object obj)
        {
            base.Init(obj);

            offset_x = Data.GetInt(this, "offset_x");
            offset_y = Data.GetInt(this, "offset_y");
            delay = Data.GetInt(this, "delay");
            level = Data.GetInt(this, "level");
        }
    }
    
    /// <summary>
    /// One spark level's range: its level and the cell offsets it covers.
    /// </summary>
    private class DataSparkInfo : Data_base
    {
        public int level = 0;
        public List<DataSparkPos> range;

        public DataSparkInfo(object obj) : base(obj)
        {
            this.level = Data.GetInt(this, "level");
            // Each element of the "range" array becomes a DataSparkPos, in master order.
            this.range = Enumerable.ToList((getData("range") as List<object>).Select(o => { return new DataSparkPos(o); }));

        }
    }
    
    /// <summary>
    /// Top of the master hierarchy: an animal name with one DataSparkInfo per spark level.
    /// </summary>
    private class DataSparkAnimal : Data_base
    {
        public string animal;
        public List<DataSparkInfo> range_list;

        public DataSparkAnimal(object obj) : base(obj)
        {
            this.animal = Data.GetString(this, "animal");
            // Each element of "range_list" becomes a DataSparkInfo; the animal string is matched
            // against lowercased AnimalId names.
            this.range_list = Enumerable.ToList((getData("range_list") as List<object>).Select(o => { return new DataSparkInfo(o); }));
        }
    }

    /// <summary>
    /// 現れるパネル情報をランダムで決定するクラス
    /// </summary>
    private class AppearPanelIdRandom : IAppearPanelIds
    {
        /// <summary>基本となるランダム選択器</summary>
        private RandomSelect<int> randomSelect;

        /// <summary>無視設定を与えたら生成される選択器</summary>
        private RandomSelect<int> ignoreSelect;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">各パネルごとの設定</param>
        public AppearPanelIdRandom(List<Data.GetStageType.AppearRate> data)
        {
            // A weighted selector over panel IDs; each ID's weight is its panel_rate.
            this.randomSelect = new RandomSelect<int>();

            foreach(Data.GetStageType.AppearRate appearRate in data)
            {
                this.randomSelect.Add(appearRate.panel_id, appearRate.panel_rate);
            }
        }

        /// <summary>
        /// 無視情報を更新します
        /// </summary>
        /// <param name="ids">使わないID情報</param>
        public void IgnoreIds(List<int> ids)
        {
            // Rebuilt from randomSelect on each call rather than from the previous ignoreSelect,
            // so ignored IDs don't pile up across calls.
            this.ignoreSelect = new RandomSelect<int>(this.randomSelect);
            this.ignoreSelect.Remove(d => ids.Contains(d));
        }

        /// <summary>
        /// 無視するパネル情報を無視しないように戻します
        /// </summary>
        public void ResetIgnoreId()
        {
            // Clearing this makes every count and draw use randomSelect again.
            this.ignoreSelect = null;
        }

        /// <summary>
        /// 現在出せるパネル種類数を取得する
        /// </summary>
        public int GetCountIds()
        {
            // Reports the size of whichever selector a draw would use at this moment.
            return ignoreSelect != null ? this.ignoreSelect.Count : this.randomSelect.Count;
        }

        /// <summary>指定座標に現れるパネルID情報を取得します</summary>
        /// <param name="x">指定位置</param>
        /// <param name="y">指定位置</param>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>具体的に配置するパネルのID情報</returns>
        public int GetNextPanelId(int x, int y, int randomType)
        {
            // The position is not used; this source depends only on the active selector.
            return GetNextPanelId(randomType);
        }

        /// <summary>パネルが現れるときに使われるIDを取得します</summary>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>配置パネルのID情報</returns>
        public int GetNextPanelId(int randomType)
        {
            // randomType is not used; a draw comes from the filtered selector while an ignore list
            // is active.
            if(this.ignoreSelect != null)
            {                
                return this.ignoreSelect.NextValue();
            }

            return this.randomSelect.NextValue();
        }
    }

    /// <summary>
    /// 現れるパネル情報を複数の中でランダムで決定するクラス
    /// </summary>
    private class AppearPanelIdListRandom : IAppearPanelIds
    {
        /// <summary>選択リスト</summary>
        private List<AppearPanelIdRandom> randomSelectList;

        /// <summary>いま出せるパネルを制限するための関数</summary>
        private Func<List<int>> calcIgnoreFunc;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="calcIgnoreFunc">いま出せる数を制限する関数</param>
        /// <param name="data">ステージ情報データ</param>
        public AppearPanelIdListRandom(Func<List<int>> calcIgnoreFunc, Data.GetStageType data)
        {
            // The ignore function is optional; when null, the ignore state is never changed here.
            this.calcIgnoreFunc = calcIgnoreFunc;

            this.randomSelectList = new List<AppearPanelIdRandom>(data.appear_rate_list.Count);
            foreach(List<Data.GetStageType.AppearRate> appearRate in data.appear_rate_list)
            {
                // Each weight table in appear_rate_list becomes one selector, and randomType
                // indexes into this list.
                this.randomSelectList.Add(new AppearPanelIdRandom(appearRate));
            }
        }

        /// <summary>
        /// 無視情報を更新します
        /// </summary>
        /// <param name="ids">使わないID情報</param>
        private void IgnoreIds(List<int> ids)
        {
            foreach(AppearPanelIdRandom appear in this.randomSelectList)
            {
                appear.IgnoreIds(ids);
            }
        }

        /// <summary>
        /// 無視するパネル情報を無視しないように戻します
        /// </summary>
        private void ResetIgnoreId()
        {
            foreach(AppearPanelIdRandom appear in this.randomSelectList)
            {
                appear.ResetIgnoreId();
            }
        }

        /// <summary>指定座標に現れるパネルID情報を取得します</summary>
        /// <param name="x">指定位置</param>
        /// <param name="y">指定位置</param>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>具体的に配置するパネルのID情報</returns>
        public int GetNextPanelId(int x, int y, int randomType)
        {
            return GetNextPanelId(randomType);
        }

        /// <summary>パネルが現れるときに使われるIDを取得します</summary>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>配置パネルのID情報</returns>
        public int GetNextPanelId(int randomType)
        {
            // タイルごとに出さないデータをセットする
            if(this.calcIgnoreFunc != null)
            {
                // The ignore list is recomputed before every draw. A null or empty result lifts
                // all ignores, and otherwise every selector filters the same IDs.
                var ids = calcIgnoreFunc();
                if(ids == null || ids.Count <= 0)
                {
                    this.ResetIgnoreId();
                }
                else
                {
                    this.IgnoreIds(ids);
                }
            }
            
            // ランダム選択子クラスから中身を決定する
            if(this.randomSelectList[randomType].GetCountIds() == 0)
            {
                // If ignoring emptied the requested selector, the draw falls back to selector 0.
                randomType = 0;
            }
            // 0 is passed because AppearPanelIdRandom ignores its randomType.
            return this.randomSelectList[randomType].GetNextPanelId(0);
        }
    }

    /// <summary>
    /// 現れるパネル情報を配列データで決定する
    /// </summary>
    private class AppearPanelIdList : IAppearPanelIds
    {
        /// <summary>配列情報</summary>
        private int[] idList;

        /// <summary>配列をどこまで出した情報か？</summary>
        private int idIndex;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">ステージ情報データ</param>
        public AppearPanelIdList(Data.GetStageType data)
        {
            // appear_list must be non-empty, since the first draw reads idList[0].
            this.idList = data.appear_list.ToArray();
            this.idIndex = 0;
        }

        /// <summary>指定座標に現れるパネルID情報を取得します</summary>
        /// <param name="x">指定位置</param>
        /// <param name="y">指定位置</param>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>具体的に配置するパネルのID情報</returns>
        public int GetNextPanelId(int x, int y, int randomType)
        {
            return GetNextPanelId(randomType);
        }

        /// <summary>パネルが現れるときに使われるIDを取得します</summary>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>配置パネルのID情報</returns>
        public int GetNextPanelId(int randomType)
        {
            int result = idList[idIndex];
            // The index wraps, so the list repeats. Example with 3 IDs: 0, 1, 2, 0, 1 and so on.
            idIndex = (idIndex + 1) % this.idList.Length;
            return result;
        }
    }

    /// <summary>
    /// 最後のボーナス用のランダムIDを返すだけのクラス
    /// </summary>
    private class AppearPanelIdLastBonus : IAppearPanelIds
    {
        /// <summary>動物タイプ配列</summary>
        private int[] enableAnimals;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="enableAnimals">設定する動物タイプ配列</param>
        public AppearPanelIdLastBonus(Global.AnimalType[] enableAnimals)
        {
            // Each animal type is scaled by 1000 here, so the draw below only has to add it.
            this.enableAnimals = enableAnimals.Select(t => (int)t * 10 * 100).ToArray();
        }

        /// <summary>指定座標に現れるパネルID情報を取得します</summary>
        /// <param name="x">指定位置</param>
        /// <param name="y">指定位置</param>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>具体的に配置するパネルのID情報</returns>
        public int GetNextPanelId(int x, int y, int randomType)
        {
            return GetNextPanelId(randomType);
        }

        /// <summary>パネルが現れるときに使われるIDを取得します</summary>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>配置パネルのID情報</returns>
        public int GetNextPanelId(int randomType)
        {
            // Starts from 10000000, then adds 20000 or 40000 with even odds, then adds one scaled
            // animal. Example: coin picks 4 and animal type 3, giving 10000000 + 40000 + 3000 =
            // 10043000.
            int result = 1 * 10000 * 1000;
            result += (UnityEngine.Random.Range(0, 2) == 0 ? 2 : 4) * 10000;
            // enableAnimals must be non-empty for the random index to exist.
            result += this.enableAnimals[UnityEngine.Random.Range(0, this.enableAnimals.Length)];
            return result;
        }
    }

    /// <summary>
    /// 指定箇所２行目以降は、別で指定するクラス
    /// </summary>
    private class StagePanelsOvers : IAppearPanelIds
    {
        /// <summary>指定位置で特殊に現れるパネルリスト</summary>
        private List<int>[] overPanels;

        /// <summary>使用したIndex情報</summary>
        private int[] useIndex;

        /// <summary>2行目以降で指定位置以外で表示するパネル情報</summary>
        private IAppearPanelIds nextAppearObject;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="stagePanels">1行目以外で出す特殊な配置情報</param>
        /// <param name="nextAppearObject">それ以外のパネルがどういうパネルを出すか</param>
        public StagePanelsOvers(List<Data.GetStageType.StagePanel> stagePanels, IAppearPanelIds nextAppearObject)
        {
            this.nextAppearObject = nextAppearObject;
            // One queue per column, plus a per-column read position into that queue.
            this.overPanels = new List<int>[CONST_NUM_X];
            this.useIndex = new int[CONST_NUM_X];

            for(int i = 0; i < this.overPanels.Length; i++)
            {
                this.overPanels[i] = new List<int>();
            }
            int[] overNum = new int[CONST_NUM_X];

            foreach(var nextPanel in stagePanels)
            {
                // Entries outside the board's columns are ignored in both passes.
                if(nextPanel.panel_x < 0 || CONST_NUM_X <= nextPanel.panel_x)
                {
                    continue;
                }

                // Each column's queue length is the largest panel_y - 5 among its entries, never
                // below 0. Example: entries at y=7 and y=9 give length 4.
                overNum[nextPanel.panel_x] = Mathf.Max(overNum[nextPanel.panel_x], nextPanel.panel_y - 5);
            }

            for(int i = 0; i < CONST_NUM_X; i++)
            {
                // Queues are pre-filled with zeros, so slots that no entry names return ID 0 when
                // consumed.
                this.overPanels[i].AddRange(new int[overNum[i]]);
            }

            foreach(var nextPanel in stagePanels)
            {
                int x = nextPanel.panel_x;
                int y = nextPanel.panel_y;

                // Entries still inside the visible rows are left for the initial layout and are
                // not queued.
                if(y < CONST_NUM_Y)
                {
                    continue;
                }

                if(x < 0 || CONST_NUM_X <= x)
                {
                    continue;
                }

                var list = this.overPanels[x];
                // Row CONST_NUM_Y maps to queue slot 0, the next row to slot 1, and so on.
                list[y - CONST_NUM_Y] = nextPanel.panel_id;
            }
        }

        /// <summary>
        /// 指定座標で残りリスト数を取得
        /// </summary>
        /// <param name="x">オフセット指定配置位置X</param>
        /// <returns>指定の位置のいまある個数</returns>
        public int GetCount(int x)
        {
            // Remaining queued IDs in column x; it reaches 0 once useIndex catches up with the
            // queue length.
            return this.overPanels[x].Count - this.useIndex[x];
        }

        /// <summary>指定座標に現れるパネルID情報を取得します</summary>
        /// <param name="x">指定位置</param>
        /// <param name="y">指定位置</param>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>具体的に配置するパネルのID情報</returns>
        public int GetNextPanelId(int x, int y, int randomType)
        {
            // A column hands out its queued IDs front to back, and only afterwards delegates to
            // nextAppearObject. y is not used to pick the slot.
            if(GetCount(x) > 0)
            {
                var ret = this.overPanels[x][useIndex[x]];
                this.useIndex[x]++;
                return ret;
            }

            return this.nextAppearObject.GetNextPanelId(x, y, randomType);
        }

        /// <summary>パネルが現れるときに使われるIDを取得します</summary>
        /// <param name="randomType">出す確率の変更用</param>
        /// <returns>配置パネルのID情報</returns>
        public int GetNextPanelId(int randomType)
        {
            // next情報をそのまま返す
            return this.nextAppearObject.GetNextPanelId(randomType);
        }
    }

    /// <summary>
    /// スパーク時の処理動作を記録するためのクラス
    /// </summary>
    private class SparkData
    {
        /// <summary>スパーク実行したパネル</summary>
        public DralaVanPanel panel;

        /// <summary>一番初めのチェーン間隔</summary>
        public int chain;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SparkData()
        {
            // none
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="panel">スパーク実行したパネル</param>
        /// <param name="chain">一番初めのチェーン間隔</param>
        public SparkData(DralaVanPanel panel, int chain)
        {
            // Stores the panel that sparked and its first chain interval.
            this.panel = panel;
            this.chain = chain;
        }
    }

    /// <summary>
    /// ステージが終了しているかを判断するクラス
    /// </summary>
    public class CheckmateCheck : GameCheckBase
    {
        /// <summary>関数から飛んでこれないのでコンストラクタからどうにかする</summary>
        private DralaVanPaz paz;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="paz">対象システム情報</param>
        public CheckmateCheck(DralaVanPaz paz)
        {
            // Keeps the board so that Check can read its checkmate flag.
            this.paz = paz;
        }

        /// <summary>
        /// ネスト構造になっている場合、リストとしてIEnumratorを返す
        /// </summary>
        public override IEnumerator<GameCheckBase> GetEnumerator()
        {
            // Has no child checks, so enumeration yields nothing.
            yield break;
        }

        /// <summary>ID情報が帰ってくる</summary>
        public override int id { get { return -1; } }

        /// <summary>実際の進行度</summary>
        public override int progress { get { return -1; } }

        /// <summary>必要なリクエスト数（リクエスト系子供が居ないなら-1）</summary>
        public override int request { get { return -1; } }

        /// <summary>
        /// 判断する
        /// </summary>
        public override bool Check()
        {
            // Reads the flag live on every call, so the result follows the board's current state.
            return paz.isCheckmate;
        }

        public override string ToString()
        {
            // Fixed text describing the condition this check tests.
            return "Checkmate==True";
        }
    }

    /// <summary>
    /// バックアップ時に送るデータ
    /// </summary>
    public class BackupApiData
    {
        /// <summary>バックアップデータのパス情報</summary>
        public string path;

        /// <summary>バックアップAPI詳細</summary>
        public string api;

        /// <summary>呼びたいパラメーター群</summary>
        public Dictionary<string, object> param;

        /// <summary>Backup時に通信OKなら呼ばれる関数</summary>
        public Action<object> callback;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public BackupApiData()
        {
        }

        /// <summary>
        /// データ付きコンストラクタ
        /// </summary>
        /// <param name="path">パス情報</param>
        /// <param name="api">api情報</param>
        /// <param name="param">API先のパラメータ群</param>
        public BackupApiData(string path, string api, Dictionary<string, object> param, Action<object> callback = null)
        {
            // callback defaults to null when omitted; the other fields are stored as given.
            this.path = path;
            this.api = api;
            this.param = param;
            this.callback = callback;
        }
    }

    /// <summary>どの程度食べたかを保持するためのクラス</summary>
    public class EatFoodCount
    {
        /// <summary>現在食べている数</summary>
        private int[] eatCount;

        public EatFoodCount(int foodNum)
        {
            // Starts with one zero count per food index from 0 to foodNum - 1.
            this.Reset(foodNum);
        }

        /// <summary>設定をリセットする</summary>
        /// <param name="foodNum">食べる種類数</param>
        public void Reset(int foodNum)
        {
            // Replaces the array, so all earlier counts are lost and food indexes must fit the new
            // size.
            this.eatCount = new int[foodNum];
        }

        /// <summary>個数を増やす場合に使う</summary>
        /// <param name="food">増やしたい食べ物</param>
        /// <param name="count">増やす数</param>
        public void AddCount(int food, int count)
        {
            // food must lie in 0 to foodNum - 1; count is added as given.
            eatCount[food] += count;
        }

        /// <summary>指定食べたものの数を取得する</summary>
        /// <param name="food">食べたもの</param>
        public int GetCount(int food)
        {
            return eatCount[food];
        }

        /// <summary>とにかくいま全部で食べた数を取得</summary>
        /// <returns>全部で食べた数</returns>
        public int GetAllCount()
        {
            // Sums every food's count. Example: with foodNum 3, AddCount(1, 2) and AddCount(2, 5)
            // give 7.
            int result = 0;
            foreach(int data in eatCount)
            {
                result += data;
            }
            return result;
        }
    }
}
