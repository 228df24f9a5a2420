/*
 * Manages the puzzle board's panels for this game component: creating and pooling panels and trace
 * lines, encoding each panel's kind in one integer id, filling the board at game start and
 * refilling it after panels are cleared. Panel ids carry the special type, color, animal and an
 * extra effect number in fixed decimal digit pairs, so CalcPanelId, the PanelIdTo helpers and
 * SetPanelStatus must agree on that layout. The `panels` grid, the panel and line pools, the
 * per-id counts in `ignoreTargetNums` and the special-type limit counters are shared across these
 * methods. A refill first drops panels down and spawns new ones, and only then animates them.
 * Coroutines count down cage and HP panel stages, play landing effects and screen shake, and
 * extend fever chains across neighbouring panels.
 */
using Piyo;
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SpecialPanel = Global.SpecialPanel;
using ColorId = Global.ColorId;
using AnimalId = Global.AnimalId;
using RestrictType = Global.RestrictType;
using static Data;

/// <summary>
/// ぷにゅ
/// </summary>
public partial class DralaVanPaz : MonoBehaviour
{
    /// <summary>
    /// Counts down each entry's timer by the frame time and, when it runs out, moves an HP panel
    /// one stage down. HpPanelBegin drops to a plain panel, and every other HP stage becomes the
    /// previous enum value. Expired entries are removed from the caller's list, and the coroutine
    /// ends once the list is empty.
    /// </summary>
    private IEnumerator HpActionCoroutine(List<PanelActionData> list)
    {
        while (list.Count > 0)
        {
            // Waits one frame before every pass, so even entries that are already due are handled
            // on the next frame at the earliest.
            yield return null;
            // While paused, timers do not advance, but the loop keeps polling every frame.
            if (this.isPause)
            {
                continue;
            }
            float add = Time.deltaTime;
            list.RemoveAll((d) =>
            {
                d.time -= add;
                if (d.time <= 0.0f)
                {
                    switch (d.panel.specialType)
                    {
                        case SpecialPanel.HpPanelBegin:
                            d.panel.SetPanelStatus(SpecialPanel.None, d.panel.color, d.panel.animal, ColorId.None);
                            break;
                        case SpecialPanel.HpPanel2:
                        case SpecialPanel.HpPanel3:
                        case SpecialPanel.HpPanel4:
                        case SpecialPanel.HpPanel5:
                        case SpecialPanel.HpPanel6:
                        case SpecialPanel.HpPanel7:
                        case SpecialPanel.HpPanel8:
                        case SpecialPanel.HpPanel9:
                            d.panel.SetPanelStatus(d.panel.specialType - 1, d.panel.color, d.panel.animal, ColorId.None);
                            break;
                    }
                    // Clears the selection marker on the panel whether or not its type matched an
                    // HP stage.
                    d.panel.selectNo = -1.0f;
                    return true;
                }
                return false;
            });
        }
    }

    /// <summary>
    /// カゴが壊れる
    /// </summary>
    private void CageDamage(DralaVanPanel panel)
    {
        // Non-cage panels are ignored, so callers may pass any panel.
        if (panel.isCage == false)
        {
            return;
        }

        this.AddRequestPlayPanelDeleteSE(panel, 1, 0.0f);
        this.PlayPanelHideEffect(panel, panel.myTransform.position, 0.0f);
        // Cage stages are consecutive enum values, so subtracting one lowers the cage by a single
        // level. CageBegin, the last level, turns the panel into a plain panel that keeps its
        // color and animal.
        if (panel.specialType == SpecialPanel.CageBegin)
        {
            panel.SetPanelStatus(SpecialPanel.None, panel.color, panel.animal, ColorId.None);
        }
        else
        {
            panel.SetPanelStatus(panel.specialType - 1, panel.color, panel.animal, ColorId.None);
        }
        panel.PlayCageAnime();
    }

    /// <summary>
    ///	カゴ付きパネルのアクションを実行するコルーチン
    /// </summary>
    private IEnumerator CageActionCoroutine(List<PanelActionData> list)
    {
        // Same timer scheme as HpActionCoroutine. When an entry expires, its panel takes one cage
        // hit if it is still caged at that moment.
        while (list.Count > 0)
        {
            yield return null;
            if (this.isPause)
            {
                continue;
            }
            float add = Time.deltaTime;
            list.RemoveAll((d) =>
            {
                d.time -= add;
                if (d.time <= 0)
                {
                    if (d.panel.isCage == true)
                    {
                        this.CageDamage(d.panel);
                    }
                    return true;
                }
                return false;
            });
        }
        yield break;
    }

    /// <summary>
    ///	動物が飛び出るぷにゅ用のメソッド
    /// </summary>
    private void JumpOutAnimal(Vector3 startPosition, AnimalId animal, float wait, int totalAttack, bool isFavorite)
    {
        // During fever, extra decoy animals with zero attack are spawned first, each one 0.1 s
        // later than the one before. For example, combo 9 gives 1 + 9/4 = 3 decoys at wait,
        // wait+0.1 and wait+0.2, and the real animal follows at wait+0.3.
        if (this.IsFever() == true)
        {
            int animalNum = 1 + m_Combo / 4;
            for (int i = 0; i < animalNum; ++i)
            {
                DralaVanAnimal animalInstance = MonoBehaviour.Instantiate(this.animalPrefab) as DralaVanAnimal;
                this.pauseObjectList.Add(animalInstance);
                animalInstance.Initialize(this, startPosition, animal, wait, 0, false);
                wait += 0.1f;
            }
        }

        // Only this last animal carries totalAttack and isFavorite, and it is the one kept in
        // `this.animal`. All animals go into pauseObjectList so that pausing affects them.
        this.animal = MonoBehaviour.Instantiate(this.animalPrefab) as DralaVanAnimal;
        this.pauseObjectList.Add(this.animal);
        this.animal.Initialize(this, startPosition, animal, wait, totalAttack, isFavorite);
    }

    public void OnEat()
    {
        this.attackEffect.Play();
        this.eatEffect.Play();
    }

    private bool IsCanBackUseLine()
    {
        // True while more lines are drawn than the locked count, meaning the newest line can still
        // be taken back.
        return this.useLines.Count > this.canBackLineLimit;
    }

    private DralaVanLine AddLine()
    {
        // The line pool is created on first use. BackUseLine and ClearUseLine push into it, so
        // AddLine must have run before either of them.
        if (this.lineBuffer == null)
        {
            this.lineBuffer = new Stack<DralaVanLine>();
        }

        DralaVanLine instance;
        if (this.lineBuffer.Count > 0)
        {
            instance = this.lineBuffer.Pop();
            instance.gameObject.SetActive(true);
        }
        else
        {
            instance = MonoBehaviour.Instantiate(this.linePrefab) as DralaVanLine;
        }

        this.useLines.Add(instance);

        // canBackLineLimit only ever rises here. It is the number of lines, counted from the
        // start, that can no longer be undone. For example, if the allowance constant were 3,
        // adding the 5th line raises the limit to 2 and marks useLines[1].
        int bef = this.canBackLineLimit;
        this.canBackLineLimit = Mathf.Max(this.useLines.Count - CONST_CAN_BACK_PANEL_NUM, this.canBackLineLimit);
        // The newest locked line is recolored and drawn above the others, so it shows where taking
        // lines back must stop.
        if (this.canBackLineLimit > bef)
        {
            DralaVanLine line = this.useLines[this.canBackLineLimit - 1];
            line.SetColor(new Color32(0xFF, 0xE3, 0x45, 0xFF));
            line.SetDepthOffset(1);
        }

        return instance;
    }

    /// <summary>
    /// Takes back the most recent line into the pool. It does not lower canBackLineLimit, so
    /// callers check IsCanBackUseLine first to avoid going past the locked lines.
    /// </summary>
    private void BackUseLine()
    {
        if (this.useLines.Count > 0)
        {
            DralaVanLine instance = this.useLines[this.useLines.Count - 1];
            this.useLines.Remove(instance);
            instance.gameObject.SetActive(false);
            this.lineBuffer.Push(instance);
        }
    }

    /// <summary>
    /// Returns every drawn line to the pool and resets the lock count, ready for a fresh trace.
    /// </summary>
    private void ClearUseLine()
    {
        if (this.useLines.Count > 0)
        {
            foreach (var line in this.useLines)
            {
                this.lineBuffer.Push(line);
                line.gameObject.SetActive(false);
            }
            this.useLines.Clear();
        }
        this.canBackLineLimit = 0;
    }

    /// <summary>
    /// パネルの座標を計算する
    /// </summary>
    private Vector3 CalcPanelPos(int x, int y)
    {
        // Cells are 90 units apart and centered on column 3, row 3. Odd columns sit half a cell
        // higher, giving a staggered layout. For example, (1, 2) gives x = -180 and y = (-1 + 0.5)
        // × 90 = -45.
        Vector3 pos = new Vector3(((x - 3) * 90f), ((y - 3) * 90f), 0);

        if (x % 2 == 1)
        {
            pos.y = ((y - 3) + 0.5f) * 90f;
        }

        return pos;
    }

    /// <summary>
    /// 指定した座標のパネルを取得
    /// </summary>
    public DralaVanPanel GetPanel(int x, int y)
    {
        // Coordinates outside the grid return null instead of throwing, so callers can probe
        // neighbours freely.
        if(0 <= x && x < CONST_NUM_X && 0 <= y && y < CONST_NUM_Y)
        {
            return panels[x, y];
        }
        return null;
    }

    private IAppearPanelIds MakeAppearPanelIdsObject(GetStageType data)
    {
        // A rate-based table takes priority over a fixed list. The random picker gets
        // CalcIgnoreIds as a delegate, so it can skip ids that have reached their appear_max cap.
        // If neither table is set, null is returned.
        if (data.appear_rate != null)
        {
            return new AppearPanelIdListRandom(CalcIgnoreIds, data);
        }
        else if (data.appear_list != null)
        {
            return new AppearPanelIdList(data);
        }
        return null;
    }
    /// <summary>
    /// ランダムに出現するパネルを作成する
    /// </summary>
    private int CreateRandomPanelId(GetStageType data, Func<IAppearPanelIds, int> getIdFunc)
    {
        // The picker is built once and then reused. After the first call, the `data` argument no
        // longer affects which picker is used.
        if (this.appearPanels == null)
        {
            this.appearPanels = new StagePanelsOvers(Global.stageTypeData.stage_panels, MakeAppearPanelIdsObject(data));
        }

        int panelId = getIdFunc(this.appearPanels);

        // 出現個数制限に当てはまっていたら作り直す。
        int loopCount = 0;
        // Re-rolls while the chosen id's special type has reached its appearance limit. The 100th
        // attempt gives up and returns 0, which CreatePanel treats as a random-type request.
        while (this.IsAppearLimit(panelId))
        {
            if (++loopCount >= 100)
            {
                return 0;
            }
            panelId = getIdFunc(this.appearPanels);
        }

        return panelId;
    }

    /// <summary>
    /// Picks an id for a specific cell, lets the picker see the coordinates, and places the new
    /// panel at that cell.
    /// </summary>
    private DralaVanPanel CreateRandomPanel(GetStageType data, int x, int y, int randomType = 0)
    {
        int panelId = this.CreateRandomPanelId(data, (ids) =>
            {
                return ids.GetNextPanelId(x, y, randomType);
            });

        DralaVanPanel panel = CreatePanel(panelId, true);

        panel._x = x;
        panel._y = y;

        panel.transform.localPosition = this.CalcPanelPos(x, y);

        return panel;
    }

    /// <summary>
    /// Same as the cell version but with no position. It serves CreatePanel when a stage id asks
    /// for a random panel.
    /// </summary>
    private DralaVanPanel CreateRandomPanel(GetStageType data, int randomType = 0)
    {
        int panelId = this.CreateRandomPanelId(data, (ids) =>
            {
                return ids.GetNextPanelId(randomType);
            });

        return CreatePanel(panelId, true);
    }

    private static int PanelIdToType(int panelId)
    {
        // Ids are laid out as TT CC AA EE in decimal digit pairs: type, color, animal, effect. For
        // example, 25030203 decodes to type 25, color 3, animal 2 and effect 3.
        return (panelId / 1000000) % 100;
    }

    private static int PanelIdToColor(int panelId)
    {
        return (panelId / 10000) % 100;
    }

    private static int PanelIdToAnimal(int panelId)
    {
        return (panelId / 100) % 100;
    }

    private static int PanelIdToEffect(int panelId)
    {
        return panelId % 100;
    }

    /// <summary>
    /// Stored colors are offsets from 1000. 0 means no color and stays 0, while 3 becomes ColorId
    /// value 1003.
    /// </summary>
    private static ColorId PanelIdToColorId(int panelId)
    {
        int colorNum = PanelIdToColor(panelId);
        if (colorNum != 0)
        {
            colorNum += 1000;
        }
        return (ColorId)colorNum;
    }

    private bool IsAppearLimit(int panelId)
    {
        // Only these special types have appearance caps. Any other type, including cages, HP
        // panels and plain panels, is never limited.
        switch (PanelIdToType(panelId))
        {
        case 11:    return this.IsAppearLimitSpecial(SpecialPanel.MightyPanel);
        case 12:    return this.IsAppearLimitSpecial(SpecialPanel.ChangeColor);
        case 13:    return this.IsAppearLimitSpecial(SpecialPanel.TimePanel);
        case 14:    return this.IsAppearLimitSpecial(SpecialPanel.ScoreUp);
        case 15:    return this.IsAppearLimitSpecial(SpecialPanel.Fall);
        case 17:    return this.IsAppearLimitSpecial(SpecialPanel.FixPanel);
        case 18:    return this.IsAppearLimitSpecial(SpecialPanel.Water);
        case 22:    return this.IsAppearLimitSpecial(SpecialPanel.SandGlassPanel);
        case 23:    return this.IsAppearLimitSpecial(SpecialPanel.OkawariPanel);
        default:    return false;
        }
    }

    private bool IsAppearLimitSpecial(SpecialPanel specialType)
    {
        // ストーリー中は出現制限が無い。
        if (Global.gameMode == Global.GameMode.Story)
        {
            return false;
        }
        // The limit is reached once the number of counted creations of this type equals the
        // stage's allowed amount, with both arrays indexed by the enum value.
        return this.specialPanelLimitCounts[(int)specialType] >= this.specialPanelLimitData[(int)specialType];
    }

    public DralaVanPanel GetPanel()
    {
        // Panel pool, created on first use. Pooled panels are reactivated and re-initialized, so
        // old state is not carried over.
        if (panelBuffer == null)
        {
            panelBuffer = new Stack<DralaVanPanel>();
        }

        DralaVanPanel panel = null;
        if (panelBuffer.Count > 0)
        {
            panel = panelBuffer.Pop();
        }
        else
        {
            panel = MonoBehaviour.Instantiate(panelPrefab) as DralaVanPanel;
        }

        panel.gameObject.SetActive(true);
        panel.Init();
        panel.SetColor(this.defaultPanelColor);
        return panel;
    }

    /// <summary>
    /// Deactivates the panel and returns it to the pool. The pool exists only after GetPanel() has
    /// run at least once.
    /// </summary>
    public void ReleasePanel(DralaVanPanel panel)
    {
        if (panel == null)
        {
            return;
        }

        panel.gameObject.SetActive(false);
        this.panelBuffer.Push(panel);
    }

    private DralaVanPanel CreatePanel(int panelId, bool isAddLimit)
    {
        // Ids below 10 are not real panels but a random-type selector, so they are resolved
        // through the random picker.
        if (panelId < 10)
        {
            return this.CreateRandomPanel(Global.stageTypeData, panelId);
        }

        DralaVanPanel panel = this.GetPanel();
        this.SetPanelStatus(panel, panelId, isAddLimit);

        return panel;
    }

    private void InitCalcIgnoreIds()
    {
        // Stages without appear_max keep no counts, and AddCalcIgnoreIdsNum then does nothing
        // because the dictionary stays null.
        if (Global.stageTypeData.appear_max == null)
        {
            return;
        }

        if (this.ignoreTargetNums == null)
        {
            this.ignoreTargetNums = new Dictionary<int, int>();
        }

        foreach (var data in Global.stageTypeData.appear_max)
        {
            // Only ids listed in appear_max get a key. Every count is reset to zero and then
            // rebuilt from the panels currently on the board.
            this.ignoreTargetNums[data.panel_id] = 0;
        }

        foreach (var panel in this.panels)
        {
            if (panel != null)
            {
                this.AddCalcIgnoreIdsNum(panel.panelId);
            }
        }
    }

    private void AddCalcIgnoreIdsNum(int id)
    {
        if (this.ignoreTargetNums == null)
        {
            return;
        }

        int value;
        // Ids without a cap have no key and are not counted. Matching uses the full id, so color
        // and animal must match as well.
        if (this.ignoreTargetNums.TryGetValue(id, out value))
        {
            this.ignoreTargetNums[id] = value + 1;
        }
    }

    private List<int> CalcIgnoreIds()
    {
        if (Global.stageTypeData.appear_max == null)
        {
            return null;
        }

        List<int> ignoreIds = new List<int>();
        foreach (var data in Global.stageTypeData.appear_max)
        {
            // An id is excluded once its on-board count reaches panel_max.
            if (this.ignoreTargetNums[data.panel_id] >= data.panel_max)
            {
                ignoreIds.Add(data.panel_id);
            }
        }

        return ignoreIds;
    }

    /// <summary>
    /// Inverse of the PanelIdTo helpers. For example, Cage3 is CageBegin + 2, which adds 3 to the
    /// effect digits and sets type 25, so with color 1003 and animal 20 the result is 25000000 +
    /// 30000 + 200 + 3 = 25030203.
    /// </summary>
    public static int CalcPanelId(SpecialPanel specialType, ColorId colorId, AnimalId animalId, ColorId changeColorId)
    {
        int panelId = 0;

        int type = 0;

        switch (specialType)
        {
            case SpecialPanel.None:
                {
                    type = 10;
                }
                break;
            case SpecialPanel.MightyPanel:
                {
                    type = 11;
                }
                break;
            case SpecialPanel.ChangeColor:
                {
                    // For color-change panels, the target color offset goes into the effect
                    // digits. SetPanelStatus adds 1000 back when decoding.
                    panelId += (int)changeColorId - 1000;
                    type = 12;
                }
                break;
            case SpecialPanel.TimePanel:
                {
                    type = 13;
                }
                break;
            case SpecialPanel.ScoreUp:
                {
                    type = 14;
                }
                break;
            case SpecialPanel.Fall:
                {
                    type = 15;
                }
                break;
            case SpecialPanel.FixPanel:
                {
                    type = 17;
                }
                break;
            case SpecialPanel.Water:
                {
                    type = 18;
                }
                break;
            case SpecialPanel.SandGlassPanel:
                {
                    type = 22;
                }
                break;
            case SpecialPanel.OkawariPanel:
                {
                    type = 23;
                }
                break;
            case SpecialPanel.CageBegin:
            case SpecialPanel.Cage2:
            case SpecialPanel.Cage3:
            case SpecialPanel.Cage4:
            case SpecialPanel.Cage5:
            case SpecialPanel.Cage6:
                {
                    panelId += (int)specialType - (int)SpecialPanel.CageBegin + 1;
                    type = 25;
                }
                break;
            case SpecialPanel.HpPanelBegin:
            case SpecialPanel.HpPanel2:
            case SpecialPanel.HpPanel3:
            case SpecialPanel.HpPanel4:
            case SpecialPanel.HpPanel5:
            case SpecialPanel.HpPanel6:
            case SpecialPanel.HpPanel7:
            case SpecialPanel.HpPanel8:
            case SpecialPanel.HpPanel9:
                {
                    panelId += (int)specialType - (int)SpecialPanel.HpPanelBegin + 1;
                    type = 26;
                }
                break;
            case SpecialPanel.Spark:
                {
                    type = 29;
                }
                break;
        }

        panelId += type * 1000000;

        int color = (int)colorId;
        if (color != 0)
        {
            color -= 1000;
        }
        color *= 10000;
        panelId += color;

        // The animal goes into the id as animalId × 10, and decoding reads (id / 100) % 100 and
        // multiplies by 10. An animal value of 20 therefore round-trips through the digits 02.
        panelId += (int)animalId * 10;

        return panelId;
    }

    private void SetPanelStatus(DralaVanPanel panel, int panelId, bool isAddLimit)
    {
        int type = PanelIdToType(panelId);
        ColorId colorId = PanelIdToColorId(panelId);
        // Multiplying by 10 restores the enum value that CalcPanelId stored as animal × 10.
        AnimalId animalId = (AnimalId)(PanelIdToAnimal(panelId) * 10);
        int effectNo = PanelIdToEffect(panelId);

        switch (type)
        {
            case 10:
                panel.SetPanelStatus(SpecialPanel.None, colorId, animalId, ColorId.None);
                break;
            case 11:
                panel.SetPanelStatus(SpecialPanel.MightyPanel, colorId, animalId, ColorId.None);
                break;
            case 12:
                panel.SetPanelStatus(SpecialPanel.ChangeColor, colorId, animalId, (ColorId)(effectNo + 1000));
                break;
            case 13:
                panel.SetPanelStatus(SpecialPanel.TimePanel, colorId, animalId, ColorId.None);
                break;
            case 14:
                panel.SetPanelStatus(SpecialPanel.ScoreUp, colorId, animalId, ColorId.None);
                break;
            case 15:
                panel.SetPanelStatus(SpecialPanel.Fall, colorId, animalId, ColorId.None);
                break;
            case 17:
                panel.SetPanelStatus(SpecialPanel.FixPanel, colorId, animalId, ColorId.None);
                break;
            case 18:
                panel.SetPanelStatus(SpecialPanel.Water, colorId, animalId, ColorId.None);
                break;
            case 22:
                panel.SetPanelStatus(SpecialPanel.SandGlassPanel, colorId, animalId, ColorId.None);
                break;
            case 23:
                panel.SetPanelStatus(SpecialPanel.OkawariPanel, colorId, animalId, ColorId.None);
                break;
            case 25:
                // The effect number is a 1-based stage, so effect 1 maps back to CageBegin itself.
                panel.SetPanelStatus((SpecialPanel.CageBegin + effectNo - 1), colorId, animalId, ColorId.None);
                break;
            case 26:
                panel.SetPanelStatus((SpecialPanel.HpPanelBegin + effectNo - 1), colorId, animalId, ColorId.None);
                break;
            case 29:
                panel.SetPanelStatus(SpecialPanel.Spark, colorId, animalId, ColorId.None);
                break;
        }

        // 出現した数を記録しておく
        this.appearSpecialPanelNums[(int)panel.specialType]++;
        // Only creations with isAddLimit count toward the per-type appearance limit checked by
        // IsAppearLimitSpecial.
        if (isAddLimit == true)
        {
            this.specialPanelLimitCounts[(int)panel.specialType]++;
        }
    }

    /// <summary>
    /// The old board is deleted before the new one is built. The line and selection lists are
    /// recreated afterwards, so nothing from a previous game carries over.
    /// </summary>
    private void MakeAllPanels()
    {
        this.DeleteAllPanels();
        this.MakePanelStartGame();
        this.useLines = new List<DralaVanLine>();
        this.usePanels = new List<DralaVanPanel>();
        this.feverUsePanels = new List<DralaVanPanel>();
    }

    private void RemoveComboBonusPanelSetting(SpecialPanel type)
    {
        // Removes the special type from both combo bonus settings, in each one only if it is
        // present.
        if (this.comboBonusPanelSetting1.Contain(type))
        {
            this.comboBonusPanelSetting1.RemoveNumerator(type);
        }
        if (this.comboBonusPanelSetting2.Contain(type))
        {
            this.comboBonusPanelSetting2.RemoveNumerator(type);
        }
    }

    void MakePanelStartGame()
    {
        this.panels = new DralaVanPanel[CONST_NUM_X, CONST_NUM_Y];

        // Registers a panel in the grid, stores its coordinates and position, and counts it toward
        // any appear_max cap.
        Action<DralaVanPanel, int, int> InitPanelPosition = (panel, x, y) =>
        {
            panels[x, y] = panel;
            panel._x = x;
            panel._y = y;
            panel.transform.localPosition = this.CalcPanelPos(x, y);
            this.AddCalcIgnoreIdsNum(panel.panelId);
        };

        // Runs after the grid has been recreated empty, so all capped counts start at zero and
        // grow as panels are placed.
        this.InitCalcIgnoreIds();

        // ステージ定義からパネルを生成する。
        foreach (var panelData in Global.stageTypeData.stage_panels)
        {
            int x = panelData.panel_x;
            int y = panelData.panel_y;
            if (y >= CONST_NUM_Y)
            {
                // 最も上に出ないので作成しない。
                continue;
            }
            // When two stage entries name the same cell, the first one wins.
            if (this.panels[x, y] != null)
            {
                continue;
            }

            DralaVanPanel panel = CreatePanel(panelData.panel_id, true);
            InitPanelPosition(panel, x, y);
        }

        // 完全ランダムでパネルを作成する。
        for (int x = 0; x < this.panels.GetLength(0); x++)
        {
            for (int y = 0; y < this.panels.GetLength(1); y++)
            {
                // Any cell the stage definition left empty gets a random panel, which the picker
                // can choose with respect to that cell.
                if (this.panels[x, y] == null)
                {
                    DralaVanPanel panel = this.CreateRandomPanel(Global.stageTypeData, x, y, 0);
                    InitPanelPosition(panel, x, y);
                }
            }
        }
    }

    string GetPanelBackLightName(DralaVanPanel panel)
    {
        // Some special types have their own backlight regardless of color. Other panels use a
        // per-color backlight, and any remaining panel gets none.
        switch (panel.specialType)
        {
        case SpecialPanel.Water:
            return "panel_bg_701_0001";
        case SpecialPanel.MightyPanel:
            return "panel_bg_301_0001";
        case SpecialPanel.SandGlassPanel:
            return "panel_bg_items";
        }

        switch (panel.color)
        {
        case ColorId.Pink:          return "panel_bg_000_0001";
        case ColorId.Purple:        return "panel_bg_000_0007";
        case ColorId.Blue:          return "panel_bg_000_0006";
        case ColorId.Emerald:       return "panel_bg_000_0005";
        case ColorId.Green:         return "panel_bg_000_0004";
        case ColorId.Yellow:        return "panel_bg_000_0003";
        case ColorId.Orange:        return "panel_bg_000_0002";
        }

        return null;
    }

    void SetEnablePanelBackLights(bool enable)
    {
        m_PanelBackLightRoot.gameObject.SetActive(enable);
    }

    void UpdatePanelBackLights()
    {
        // The backlight sprites, one per cell, are created and positioned only once. Later calls
        // just update them.
        if (m_PanelBackLights == null)
        {
            m_PanelBackLights = new UISprite[CONST_NUM_X, CONST_NUM_Y];
            Vector3 scale = m_PanelBackLightPrefab.transform.localScale;

            for (int x = 0; x < CONST_NUM_X; ++x)
            {
                for (int y = 0; y < CONST_NUM_Y; ++y)
                {
                    UISprite light = MonoBehaviour.Instantiate(m_PanelBackLightPrefab) as UISprite;
                    Transform trans = light.transform;
                    light.gameObject.SetActive(true);
                    trans.parent = m_PanelBackLightRoot;
                    trans.localScale = scale;
                    m_PanelBackLights[x, y] = light;

                    trans.localPosition = CalcPanelPos(x, y);
                }
            }
        }

        for (int x = 0; x < CONST_NUM_X; ++x)
        {
            for (int y = 0; y < CONST_NUM_Y; ++y)
            {
                string name = panels[x, y] == null ? null : GetPanelBackLightName(panels[x, y]);
                UISprite light = m_PanelBackLights[x, y];

                // Empty cells and panels without a backlight name hide their sprite.
                if (string.IsNullOrEmpty(name))
                {
                    light.gameObject.SetActive(false);
                }
                else
                {
                    light.gameObject.SetActive(true);
                    light.spriteName = name;
                }
            }
        }
    }

    /// <summary>
    ///	パネルの座標と大きさを調整するコルーチン
    /// </summary>
    IEnumerator ShowEmptyPanels(DralaVanPanel[,] showPanelList)
    {
        // Start positions are wherever the panels were put before this runs, which for new panels
        // is above the board. Targets are each panel's own grid cell.
        Vector3 [,] startPosList = new Vector3[showPanelList.GetLength(0), showPanelList.GetLength(1)];
        Vector3 [,] endPosList = new Vector3[showPanelList.GetLength(0), showPanelList.GetLength(1)];

        for (int x = 0; x < startPosList.GetLength(0); ++x)
        {
            for (int y = 0; y < startPosList.GetLength(1); ++y)
            {
                if (showPanelList[x, y] != null)
                {
                    startPosList[x, y] = showPanelList[x, y].transform.localPosition;
                    endPosList[x, y] = this.CalcPanelPos(x, y);
                    showPanelList[x, y].SetSize(1.0f);
                }
            }
        }

        // The bounce movement runs only while the board input lock is enabled or during the last
        // bonus. Otherwise the coroutine ends without moving the panels.
        if (this.lockCollider.enabled || this.isLastBonus)
        {
                yield return StartCoroutine(Piyo.Coroutine.RateTime<int>(0, this.panelMoveTime, (rate) =>
                {
                    float time = Piyo.Easing.easeOutBounce(rate);
                    for (int x = 0; x < startPosList.GetLength(0); ++x)
                    {
                        for (int y = 0; y < startPosList.GetLength(1); ++y)
                        {
                            if (showPanelList[x, y] != null)
                            {
                                showPanelList[x, y].myTransform.localPosition = Vector3.Lerp(startPosList[x, y], endPosList[x, y], time);
                            }
                        }
                    }
                }));
        }
    }

    /// <summary>
    /// Walks down column x from y and returns the lowest empty cell a panel above can reach. Fixed
    /// panels are passed over, while a movable panel stops the search. For example, with row 2
    /// empty, row 1 fixed and row 0 empty, a panel at row 3 gets 0.
    /// </summary>
    int CalcFallPoint(int x, int y, int lastY)
    {
        if (y < 0)
        {
            return lastY;
        }
        if (this.panels[x, y] != null)
        {
            if (this.panels[x, y].isPositionFix)
            {
                return this.CalcFallPoint(x, y - 1, lastY);
            }
            return lastY;
        }

        // The assignment inside the argument records this empty row as the best landing spot so
        // far before the search continues downward.
        return this.CalcFallPoint(x, y - 1, lastY = y);

    }

    /// <summary>
    ///	空いた場所にパネルを生成するコルーチン
    /// </summary>
    IEnumerator MakeEmptyPanels()
    {
        // Outside story mode, a pending special panel is placed at the remembered cell before
        // gravity runs, so it falls with the rest.
        if (this.panelChange == true && Global.gameMode != Global.GameMode.Story)
        {
            this.panelChange = false;
            if(this.panels[this.panelChangeX, this.panelChangeY] == null)
            {
                this.panels[this.panelChangeX, this.panelChangeY] = this.ChoiceCreateSpecialPanel(this.panelChangeX, this.panelChangeY, this.selectPanelNum);
                this.panels[this.panelChangeX, this.panelChangeY].CreateAfterCall(this);
            }
        }

        DralaVanPanel[,] newPanels = new DralaVanPanel[this.panels.GetLength(0), this.panels.GetLength(1)];
        int[,] fallSizes = new int[this.panels.GetLength(0), this.panels.GetLength(1)];

        int fallCount = 0;
        for (int x = 0; x < this.panels.GetLength(0); ++x)
        {
            // Rows are scanned from the bottom, so lower panels settle first and panels above them
            // land on top. fallSizes keeps each drop distance for the landing effects.
            for (int y = 0; y < this.panels.GetLength(1); ++y)
            {
                if(this.panels[x, y] != null && this.panels[x, y].isPositionFix == false)
                {
                    int fallPoint = this.CalcFallPoint(x, y - 1, y);

                    if (fallPoint != y)
                    {
                        newPanels[x, fallPoint] = this.panels[x, fallPoint] = this.panels[x, y];
                        this.panels[x, y] = null;

                        this.panels[x, fallPoint]._y = fallPoint;

                        fallSizes[x, fallPoint] = y - fallPoint;
                        ++fallCount;
                    }
                }
            }
        }

        // Counts are rebuilt after the drop so that caps see the panels that remain before new
        // ones are created.
        InitCalcIgnoreIds();

        float appearTime = this.playGameTime;
        // In turn mode, scripted panels are allowed one unit ahead of the current game time.
        if (this.restricType == RestrictType.Turn)
        {
            ++appearTime;
        }

        int appearNum = 0;
        for (int x = 0; x < this.panels.GetLength(0); ++x)
        {
            int offsetY = 0;
            // Refilling stops for the rest of the board once the restore limit is reached. Cells
            // left empty stay null.
            if (this.restorePanelCount >= this.restoreLimit)
            {
                break;
            }
            for (int y = 0; y < this.panels.GetLength(1); ++y)
            {
                if (this.restorePanelCount >= this.restoreLimit)
                {
                    break;
                }
                if (this.panels[x, y] == null)
                {
                    DralaVanPanel panel = null;
                    if (Global.stageTypeData.appear_panel != null)
                    {
                        // Scripted panels are used strictly in list order. If the next one is not
                        // due yet, the cell gets a random panel and the script waits.
                        if (this.insertAppearIndex < Global.stageTypeData.appear_panel.Count)
                        {
                            var data = Global.stageTypeData.appear_panel[this.insertAppearIndex];
                            if (data.appear_time <= appearTime)
                            {
                                panel = CreatePanel(data.panel_id, true);
                                ++this.insertAppearIndex;
                            }
                        }
                    }
                    if (panel == null)
                    {
                        panel = this.CreateRandomPanel(Global.stageTypeData, x, y, 0);
                    }

                    this.panels[x, y] = panel;

                    Vector3 startPos = this.CalcPanelPos(x, y);
                    // New panels in a column are stacked above the top row, one cell apart. For
                    // example, with 7 rows and rows 5 and 6 empty, they start at rows 7 and 8, and
                    // both fall 7 + 0 - 5 = 7 + 1 - 6 = 2 cells.
                    startPos.y = this.CalcPanelPos(x, this.panels.GetLength(1)).y + offsetY * 90f;
                    fallSizes[x, y] = this.panels.GetLength(1) + offsetY - y;
                    panel.transform.localPosition = startPos;

                    newPanels[x, y] = panel;

                    this.AddCalcIgnoreIdsNum(panel.panelId);
                    ++offsetY;
                    // Restore counting only applies when the limit is below 999.
                    if (this.IsEnableRestoreLimit())
                    {
                        ++this.restorePanelCount;
                    }
                    panel.CreateAfterCall(this);

                    ++fallCount;
                    ++appearNum;
                }
                this.panels[x, y]._x = x;
                this.panels[x, y]._y = y;
            }
        }

        // The landing effect starts separately, with a strength based on how many panels appeared.
        StartCoroutine(PlayPanelDownEffectCoroutine(fallSizes, CalcPanelDownLevel(appearNum)));

        // During fever, the colour swap from feverColorFrom to feverColorTo is run again, so new
        // panels also get the fever colour.
        if (this.IsFever() && this.feverColorFrom != this.feverColorTo)
        {
            this.ChangeColor(this.feverColorFrom, this.feverColorTo);
        }

        return this.ShowEmptyPanels(newPanels);
    }

    IEnumerator PlayPanelDownEffectCoroutine(int[,] fallSize, ePanelDownLevel level)
    {
        // The short delay lets the sound and particles line up with the landing rather than with
        // the start of the fall.
        yield return new WaitForSeconds(0.1f);

        switch (level)
        {
            case ePanelDownLevel.Level2:
            case ePanelDownLevel.Level3:
                this.sePanelDownDataHeavy.Play();
                break;
            case ePanelDownLevel.Level1:
                this.sePanelDownData.Play();
                break;
            case ePanelDownLevel.Level0:
                this.sePanelDownDataLight.Play();
                break;
            default:
                throw new System.InvalidOperationException("Unexpected value level = " + level);
        }

        // The particle pool and the shake level are both chosen from the level's integer value, so
        // the level order has to match the arrays.
        ParticlePool useEffect = m_PanelDownEffects[(int)level];
        float scale = panelRoot.lossyScale.x;

        Vector3 basePos = panelRoot.position;

        // Effects are placed half a block below each cell center, at its lower edge, scaled to
        // world size.
        basePos.y -= CONST_BLOCK_WIDTH_HALF * scale;

        for (int x = 0; x < fallSize.GetLength(0); ++x)
        {
            for (int y = 0; y < fallSize.GetLength(1); ++y)
            {
                if (fallSize[x, y] <= 0)
                {
                    continue;
                }

                // Stacked panels that fell the same distance play only one effect, at the lowest
                // panel of the run.
                if (y == 0 || fallSize[x, y] != fallSize[x, y - 1])
                {
                    useEffect.Play(basePos + CalcPanelPos(x, y) * scale, 0.0f);
                }
            }
        }

        if (level > ePanelDownLevel.Level0)
        {
            // Level1 uses shake index 0 and Level2 uses index 1. Level0 has no shake.
            int shakeLevel = ((int)level) - 1;
            StartCoroutine(PanelDownShakeCoroutine(shakeLevel));
        }

        yield break;
    }

    private bool IsEnableRestoreLimit()
    {
        return this.restoreLimit < 999;
    }

    IEnumerator PanelDownShakeCoroutine(int shakeLevel)
    {
        // Resting positions are recorded on the first shake only. Every later shake is offset from
        // those positions, so overlapping shakes do not drift.
        if (m_PanelDownShakeStartPos == null)
        {
            m_PanelDownShakeStartPos = new Vector3[panelDownShakeTarget.Length];
            for (int i = 0; i < panelDownShakeTarget.Length; ++i)
            {
                m_PanelDownShakeStartPos[i] = panelDownShakeTarget[i].localPosition;
            }
        }

        float time = 0;
        float shakeTime = panelDownShakeTime[shakeLevel];
        Vector3 shakeSize = panelDownShakeSize[shakeLevel];
        int shakeNum = panelDownShakeNum[shakeLevel];
        while (time < shakeTime)
        {
            float timeRate = time / shakeTime;
            // This is a damped sine with shakeNum full cycles. For example, with shakeNum 1 at a
            // quarter of the time, sin(π/2) = 1 and the amplitude is 0.75 of shakeSize.
            float sin = Mathf.Sin(timeRate * shakeNum * Mathf.PI * 2.0f);
            Vector3 offset = shakeSize * (sin * (1.0f - timeRate));

            for (int i = 0; i < panelDownShakeTarget.Length; ++i)
            {
                panelDownShakeTarget[i].localPosition = m_PanelDownShakeStartPos[i] + offset;
            }

            yield return null;
            time = Mathf.Min(shakeTime, time + Time.deltaTime);
        }
    }

    /// <summary>
    /// フィーバーでのブロックを探索するコルーチン
    /// </summary>
    IEnumerator CheckFeverBlock(int x, int y, float selectNo, int selectCount, int mode)
    {
        var begin = this.panels[x, y];
        if (null == begin)
        {
            yield break;
        }

        if (!begin.canDelete)
        {
            yield break;
        }

        // A negative selectNo marks a panel that is not part of the chain, so the search never
        // starts from it.
        if (begin.selectNo < 0.0f)
        {
            yield break;
        }

        if (selectCount <= 0)
        {
            yield break;
        }

        // The 3×3 block of array neighbours is clipped to the grid. The begin panel is scanned too
        // but is skipped while it is already in usePanels.
        for (int range_x = x - 1; range_x <= x + 1; ++range_x)
        {
            for (int range_y = y - 1; range_y <= y + 1; ++range_y)
            {
                if (range_x < 0 || range_x >= this.panels.GetLength(0) || range_y < 0 || range_y >= this.panels.GetLength(1))
                {
                    continue;
                }

                DralaVanPanel target = this.panels[range_x, range_y];
                if (target == null)
                {
                    continue;
                }

                // Checking usePanels keeps a panel from being added twice, and spark panels never
                // join the chain.
                if (!this.usePanels.Contains(target) && this.CheckNextPanel(begin, target, mode) && target.specialType != SpecialPanel.Spark)
                {
                    target.SetColor(new Color(1.0f, 0.6f, 0.0f, 1.0f));
                    target.selectNo = selectNo + 1;
                    target.isFever = true;
                    target.PlayScaleAnime(1.2f, 0.5f);
                    this.feverUsePanels.Add(target);
                    this.usePanels.Add(target);
                    int nextMode = mode;
                    // The mode passed to CheckNextPanel has bit 0 flipped when the colors differ
                    // and bit 1 flipped when the animals differ.
                    if (begin.color != target.color)
                    {
                        nextMode ^= 1;
                    }
                    if (begin.animal != target.animal)
                    {
                        nextMode ^= 2;
                    }
                    // Each added panel waits panelFevTime before its own neighbours are searched,
                    // which spreads the chain out over time.
                    yield return new WaitForSeconds(panelFevTime);
                    yield return StartCoroutine(this.CheckFeverBlock(range_x, range_y, target.selectNo, selectCount - 1, nextMode));
                }
            }
        }
    }
}
