/*
 * Sets up one play session of the panel game and reports its results to the server. InitCoroutine
 * runs a chain of yielded loads in a set order: optional spark data, app config (which also fills
 * Global.gameImage when it is null), the background-character asset bundle, a queued batch of
 * sound loads, and the item master. It then builds the UI, characters, animator flags, counters
 * and panel spawn weights, and ends with GameReset. Each loaded sound handle that passes through
 * AddSoundList joins soundList, and pauseable objects join pauseObjectList; LoadLevel unloads
 * those sounds and the bundle before a scene change. End-of-game results are built as parameter
 * dictionaries, written to temp files, then sent, and the files are deleted only after every reply
 * arrives.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DralaVanPaz : MonoBehaviour
{
    /// <summary>
    /// Runs to completion before play can start, because GameReset at the end needs every field set
    /// here; each yield waits for one loading step before the next begins.
    /// </summary>
    IEnumerator InitCoroutine()
    {
        // Spark range data is loaded first and only for stages that enable sparks; the spark sound
        // handles further down use the same flag.
        if (Global.stageInfoStatus.isEnableSpark)
        {
            yield return StartCoroutine(InitSparkRangeData());
        }

        // The slide speed setting is an enum used directly as an index into the speed table, so
        // every enum value needs a matching table entry.
        panelSlideTargetTime = Global.panelSlideSpeedValue[(int)Global.panelSlideSpeed];

        // Passing true includes animations on inactive children, so the last-bonus animations are
        // still registered after the object is deactivated a few lines below.
        foreach (Animation anim in lastBonusObject.GetComponentsInChildren<Animation>(true))
        {
            pauseObjectList.Add(new PauseableAnimation(anim));
        }
        pauseObjectList.Add(new PauseableAnimation(countDownGo));
        pauseObjectList.Add(new PauseableAnimation(dangerFrameAnim));
        pauseObjectList.Add(new PauseableAnimation(hurryUpAnim));
        lastBonusObject.SetActive(false);


        // App config must load before the character setup further down, because that step reads
        // Global.gameImage, which this coroutine fills when it is still null.
        yield return StartCoroutine(LoadAppConfigDataCoroutine());

        yield return AssetBundleManager.GetAssetBundle(
            "bgchara/bgchara.unity3d",
            delegate (AssetBundle bundle)
            {
                m_BGCharaAssetBundle = bundle;
                // The atlas is taken from the bundle's main asset, so LoadLevel clears this
                // reference and then unloads the bundle.
                m_BGCharaAtlas = (bundle.mainAsset as GameObject).GetComponent<UIAtlas>();
            }
        );

        soundList = new List<SoundManager.ISoundHandle>();
        int bgmNo = 0;
        // A positive bgmNo from the stage overrides the default. With 0 or less the choice falls
        // to the game mode, e.g. a Story stage with bgmNo 0 gets 3 and a ScoreAttack stage with
        // bgmNo 0 gets 2.
        if (0 < Global.stageInfoStatus.bgmNo)
        {
            bgmNo = Global.stageInfoStatus.bgmNo;
        }
        else
        {
            if (Global.gameMode == Global.GameMode.ScoreAttack)
            {
                bgmNo = 2;
            }
            else
            {
                bgmNo = 3;
            }
        }
        // These RequestLoad calls only queue requests; the sounds are loaded together when
        // SoundManager.ApplyRequest is yielded below. AddSoundList records each handle so
        // LoadLevel can unload it.
        bgmData = AddSoundList(SoundManager.RequestLoadBGM((SoundManager.eBgmResource)bgmNo));
        jingleResultData = AddSoundList(SoundManager.RequestLoadJINGLE(SoundManager.eJingleResource.Result));
        jingleGameOverData = AddSoundList(SoundManager.RequestLoadJINGLE(SoundManager.eJingleResource.GameOver));
        seDecideData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Decide));
        seCancelData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Cancel));
        seTimeupData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.TimeUp));
        seStartFeverData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.OnFever));
        seReadyData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Ready));
        seStartData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Start));
        sePaintData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.AppearSpecia));
        sePanelDownData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Shake));
        sePanelDownDataLight = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.ShakeLight));
        sePanelDownDataHeavy = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.ShakeHeavy));
        seNewRecordData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.NewRecord));
        sePanelDeleteAllData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.AllDelete));
        seBombAppearData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.AppearBomb));
        seBombData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.UseBomb));
        sePanelSelectData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelSelect));
        sePanelReturnData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelBack));
        seHurryUpData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HurryUp));
        seScoreMotionData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.ScoreMotion));
        // The fourteen delete sounds fill indexes 0 to 13 of sePanelDeleteData, so that array must
        // hold at least 14 entries.
        sePanelDeleteData[0] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete));
        sePanelDeleteData[1] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete01));
        sePanelDeleteData[2] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete02));
        sePanelDeleteData[3] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete03));
        sePanelDeleteData[4] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete04));
        sePanelDeleteData[5] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete05));
        sePanelDeleteData[6] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete06));
        sePanelDeleteData[7] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete07));
        sePanelDeleteData[8] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete08));
        sePanelDeleteData[9] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete09));
        sePanelDeleteData[10] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete10));
        sePanelDeleteData[11] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete11));
        sePanelDeleteData[12] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete12));
        sePanelDeleteData[13] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.PanelDelete13));
        seBuzzerData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Ng));
        // サークルが有効の場合のみ
        if (Global.stageInfoStatus.isEnableSpark)
        {
            seSparkCreateData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.SparkCreate));
            seSparkCreateConfirmData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.SparkCreateConfirm));
            seSparkDataList = new SoundManager.ISoundHandle[8];
            for (int i = 0; i < seSparkDataList.Length; i++)
            {
                // Spark sounds are picked by adding i to the first enum value, so Spark1 through
                // Spark1+7 must be eight consecutive enum members; SparkToWait1 follows the same
                // rule below.
                seSparkDataList[i] = AddSoundList(SoundManager.RequestLoadSE((SoundManager.eSeResource)((int)SoundManager.eSeResource.Spark1 + i)));
            }
            seSparkToWaitDataList = new SoundManager.ISoundHandle[8];
            for (int i = 0; i < seSparkToWaitDataList.Length; i++)
            {
                seSparkToWaitDataList[i] = AddSoundList(SoundManager.RequestLoadSE((SoundManager.eSeResource)((int)SoundManager.eSeResource.SparkToWait1 + i)));
            }
        }
        // Some handles, such as this one, are not stored in a field; they are kept only in
        // soundList, which still lets LoadLevel unload them.
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Critical));
        //パズドラ便宜上追加
        seHardPanelSelectData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelSelect));
        seCagePanelData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.BreakCage));
        seDarkMatterData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.DarkMatter));
        seWaterPanelData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.BreakWater));
        seUseItemData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.UseInGameItem));
        sePanelEasyDeleteAllData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.AllDeleteMini));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Medal));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.MedalComplete));
        // Like the normal delete sounds, these fill indexes 0 to 13, so seHardPanelDeleteData
        // needs at least 14 slots.
        seHardPanelDeleteData[0] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete));
        seHardPanelDeleteData[1] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete01));
        seHardPanelDeleteData[2] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete02));
        seHardPanelDeleteData[3] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete03));
        seHardPanelDeleteData[4] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete04));
        seHardPanelDeleteData[5] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete05));
        seHardPanelDeleteData[6] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete06));
        seHardPanelDeleteData[7] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete07));
        seHardPanelDeleteData[8] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete08));
        seHardPanelDeleteData[9] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete09));
        seHardPanelDeleteData[10] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete10));
        seHardPanelDeleteData[11] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete11));
        seHardPanelDeleteData[12] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete12));
        seHardPanelDeleteData[13] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.HardPanelDelete13));
        seEatEndData = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.EatEnd));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Dog));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Cat));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Bird));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Rabbit));
        AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.Hamster));
        // Fever's SE
        seFeverGaugeUpPreviewList = new SoundManager.ISoundHandle[3];
        seFeverGaugeUpPreviewList[0] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpPreview1));
        seFeverGaugeUpPreviewList[1] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpPreview2));
        seFeverGaugeUpPreviewList[2] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpPreview3));
        seFeverGaugeUpDecideList = new SoundManager.ISoundHandle[3];
        seFeverGaugeUpDecideList[0] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpDecide1));
        seFeverGaugeUpDecideList[1] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpDecide2));
        seFeverGaugeUpDecideList[2] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeUpDecide3));
        seFeverGaugeFlashList = new SoundManager.ISoundHandle[6];
        seFeverGaugeFlashList[0] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash1));
        seFeverGaugeFlashList[1] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash2));
        seFeverGaugeFlashList[2] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash3));
        seFeverGaugeFlashList[3] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash4));
        seFeverGaugeFlashList[4] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash5));
        seFeverGaugeFlashList[5] = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGaugeFlash6));
        m_SeFeverGetChip = AddSoundList(SoundManager.RequestLoadSE(SoundManager.eSeResource.FeverGetChip));

        // Waiting here makes sure every sound queued above has finished loading before the rest of
        // the setup runs.
        yield return SoundManager.ApplyRequest();

        // SoundManager.ApplyRequest();の後にやった方がベスト
        bgmTimeStopData = AddSoundList(SoundManager.RequestLoadBGM(SoundManager.eBgmResource.PlayTimeStop));
        // Fever中はbgmを切り替える
        bgmFeverData = AddSoundList(SoundManager.RequestLoadBGM(SoundManager.eBgmResource.PlayFever));
        // This second batch is applied without a yield, so the time-stop and fever BGM may still
        // be loading when setup goes on.
        SoundManager.ApplyRequest();

        m_FeverRoot.SetActive(Global.stageInfoStatus.isEnableFever);

        // ステージ背景を初期化
        stageBackGround.Initialize();

        // ゲームアイテム
        if (Global.gameMode == Global.GameMode.ScoreAttack || Global.stageInfoStatus.possibleItemList.Length <= 0)
        {
            // Items are hidden in ScoreAttack, and in any stage whose possible item list is empty.
            useItem.gameObject.SetActive(false);
        }
        else
        {
            List<mst_item> mstItemList = null;
            yield return AppConfig.LoadMasterItem(list => mstItemList = list);

            int[] possibleItemList = Global.stageInfoStatus.possibleItemList;
            // An item is kept only if the master marks it usable in game and the stage lists its
            // id. For example, a stage allowing ids {3, 7} with master items 3 (usable), 5
            // (usable) and 7 (not usable) leaves only item 3.
            mst_item[] useItemList =
                mstItemList
                .Where(i => i.on_game_flag != 0)								// ゲームで使用できて
                .Where(i => Array.IndexOf(possibleItemList, (int)i.mst_item_id) >= 0)	// ステージで使用できるなら
                .ToArray();

            if (useItemList.Length <= 0)
            {
                useItem.gameObject.SetActive(false);
            }
            else
            {
                // Counts start at zero, so an allowed item the user does not own is passed to
                // Setup with a count of 0. The inner break stops at the first matching item id.
                int[] itemNums = new int[useItemList.Length];
                foreach (Data_user_item item in Status.instance.itemList)
                {
                    for (int i = 0; i < useItemList.Length; ++i)
                    {
                        if (item.mst_item_id == useItemList[i].mst_item_id)
                        {
                            itemNums[i] = (int)item.item_num;
                            break;
                        }
                    }
                }
                useItem.Setup(useItemList, itemNums, OnClickItemSwitch, OnClickItemButton);
            }
        }

        // カウント系をリセット
        eatFoodCount = new EatFoodCount(GetFoodNum());


        // Starts with no fever-disabled colors; an empty array rather than null keeps later reads
        // from needing a null check.
        feverDisableColors = new Global.ColorId[0];
        enableNormalColors = CalcEnableNormalColors(Global.stageTypeData);

        // Scale from UI units to screen pixels, e.g. a 1920-pixel-high screen with manualHeight
        // 960 gives 2.0.
        screenRatio = (float)Screen.height / uiRoot.manualHeight;

        MakeSuccessCheck(Global.stageInfoStatus.completeStatus);


        // The restriction type is copied into a field before the end check that uses it is built.
        restricType = Global.restrictType;
        MakeEndCheck(restricType, Global.stageInfoStatus.completeStatus);

        if (Global.gameMode == Global.GameMode.ScoreAttack)
        {
            completeDisplay.gameObject.SetActive(false);
        }
        else
        {
            // In ScoreAttack the completion display is hidden; other modes pass this component and
            // the stage's complete status to it.
            completeDisplay.Setup(this, Global.stageInfoStatus.completeStatus);
        }

        LoadingManager.StartFadeIn(null);
        SetLoadingDisplayCorresponding(true);

        // キャラクター背景をセットアップ
        List<DralaVanCharacter> charaList = new List<DralaVanCharacter>();
        // One character is created for each entry in Global.gameImage.main and parented under the
        // non-fever root. Each is registered for pausing and collected into noFeverCharaList.
        foreach (Data.ScoreAttackStart.GameImage.Main data in Global.gameImage.main)
        {
            DralaVanCharacter chara = Instantiate(charaPrefab) as DralaVanCharacter;
            chara.transform.parent = noFeverCharaRoot;

            SetupChara(chara, data.image, data.imageInfo);
            chara.SetAnim(data.anim);
            chara.PlayAnim();

            pauseObjectList.Add(chara);
            charaList.Add(chara);
        }
        noFeverCharaList = charaList.ToArray();

        // フィーバー中のキャラアニメ再生ONに
        feverCharaLeft.SetAnim("Fever");
        // Both fever characters get the "Fever" animation and join the pause list, but nothing
        // here starts playback.
        feverCharaRight.SetAnim("Fever");
        pauseObjectList.Add(feverCharaLeft);
        pauseObjectList.Add(feverCharaRight);

        // Hash化キャッシュ
        animatorLineLengthID = Animator.StringToHash("LineLength");
        animatorReleaseTriggerID = Animator.StringToHash("ReleaseTrigger");
        animatorStartFeverID = Animator.StringToHash("StartFever");

        // フィーバーゲージ増加ショートの演出を切り替える
        if (Global.stageInfoStatus.isEnableFever)
        {
            // Fever animators start in the normal, not shortened or extended, state, and every
            // short/normal pair shows its normal object.
            feverCountDogs.SetBool("FeverShort", false);
            feverExecDogs.SetBool("FeverShort", false);

            // 延長
            feverExecDogs.SetBool("FeverExtend", false);

            foreach (var shortSwitch in feverShortSwitchList)
            {
                shortSwitch.shortObj.SetActive(false);
                shortSwitch.normalObj.SetActive(true);
            }
            // 座標はここでは変更しません
            feverCountDogs.SetInteger(animatorLineLengthID, 0);	// リセット
            feverExecDogs.SetInteger(animatorLineLengthID, 0);	// リセット
        }

        // Both fever animators are deactivated here whatever the fever flag was, so the resets
        // above only take effect if they are turned on later.
        feverCountDogs.gameObject.SetActive(false);
        feverExecDogs.gameObject.SetActive(false);

        // Per-game counters are sized to fixed slot counts; the 34-slot special panel arrays match
        // the size of the limit table built in LoadAppConfigDataCoroutine.
        deleteAnimalNums = new int[6];
        deleteColorNums = new int[17];
        deleteAnyNum = 0;

        appearSpecialPanelNums = new int[34];
        useAnimalList = new List<Global.AnimalId>();
        // The loop starts at 1, so the first entry of Global.animals is never added to
        // useAnimalList.
        for (int i = 1; i < Global.animals.Count; ++i)
        {
            useAnimalList.Add(Global.animals[i].id);
        }
        lastBonusRatio = 1.0f;

        specialPanelLimitCounts = new int[34];


        // 出現パネルの比率調整
        const float denominator = 200;
        rndopPanelCreate.AddNumerator(CONST_SPECIAL_KEY, 4);		// Special
        rndopPanelCreate.AddNumerator(CONST_CHANGE_COLOR_KEY, 3);	// ChageColor
        rndopPanelCreate.AddNumerator(CONST_SAND_GRASS_KEY, 2);		// Sand
        rndopPanelCreate.AddNumerator(CONST_TIME_PANEL_KEY, 3);		// Time
        rndopPanelCreate.AddNumerator(CONST_SCORE_UP_PANEL_KEY, 0);
        rndopPanelCreate.AddNumerator(CONST_OKAWARI_PANEL_KEY, 0);
        // The last entry takes whatever is left of 200. If the setting started empty and its
        // denominator is the sum of the numerators added so far, that sum is 4+3+2+3+0+0 = 12, so
        // Normal gets 188, a 188/200 share.
        rndopPanelCreate.AddNumerator(string.Empty, denominator - rndopPanelCreate.denominator);	// Normal

        // ステージ情報
        if (Global.gameMode == Global.GameMode.Story)
        {
            // ターン制
            uiTurnBar.Setup(Global.stageInfoStatus.starScore, Global.selectAreaType);
            // area_id is set only in Story mode; MakeStoryEndParam sends it later.
            area_id = Global.selectAreaId;
        }
        storyTalkExist = false;
        checkMateType = Global.stageInfoStatus.checkMateType;

        containedAnimals = Global.ExtractContainedAnimals(Global.stageTypeData);

        SetSelectNumActive(false);
        // GameReset comes last, after every table, counter and UI part above is ready.
        GameReset();
    }

    /// <summary>
    /// Reads the app config JSON, builds the combo bonus spawn settings and the special panel limit
    /// table, and fills Global.gameImage from the config if nothing set it earlier.
    /// </summary>
    IEnumerator LoadAppConfigDataCoroutine()
    {
        string json = string.Empty;
        yield return AppConfig.LoadAppConfigData(s => json = s);
        Dictionary<string, object> dec = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        appConfigData = new AppConfig.AppConfigData(dec);
        comboBonusPanelSettingOriginal1 = GetComboBonusPanelSetting(appConfigData.get_combo_bonus_14panel);
        comboBonusPanelSettingOriginal2 = GetComboBonusPanelSetting(appConfigData.get_combo_bonus_21panel);

        AppConfig.SpecialPanelLimitData[] limitData = appConfigData.special_panel_limit_data;
        // Every slot starts at 999999, so a panel with no config entry is in effect unlimited.
        int[] limits = new int[34];
        for (int i = 0; i < limits.Length; ++i)
        {
            limits[i] = 999999;
        }
        for (int i = 0; i < limitData.Length; ++i)
        {
            // sp_panel is used directly as an index, so it must lie in 0 to 33. A limit of 0 is
            // read as no limit, e.g. an entry {sp_panel 5, limit 0} leaves slot 5 at 999999, while
            // {sp_panel 5, limit 3} sets it to 3.
            int index = limitData[i].sp_panel;
            limits[index] = limitData[i].limit;
            if (limits[index] == 0)
            {
                limits[index] = 999999;
            }
        }
        specialPanelLimitData = limits;

        if (Global.gameImage == null)
        {
            Global.gameImage = new Data.ScoreAttackStart.GameImage(appConfigData.getData("game_image"));
        }
    }

    /// <summary>
    /// Builds a weighted table of special panels from config rows on a 100 scale; rows with rate 0
    /// are skipped, and None takes the remainder. With rates 10 and 5, and a denominator that sums
    /// the numerators, None gets 100 − 15 = 85.
    /// </summary>
    static DralaVanRandomPanelSetting<Global.SpecialPanel> GetComboBonusPanelSetting(AppConfig.GetComboBonusPanelData[] comboBonusPanelData)
    {
        DralaVanRandomPanelSetting<Global.SpecialPanel> setting = new DralaVanRandomPanelSetting<Global.SpecialPanel>();
        for (int i = 0; i < comboBonusPanelData.Length; ++i)
        {
            if (comboBonusPanelData[i].rate == 0)
            {
                continue;
            }
            int id = comboBonusPanelData[i].sp_panel;
            // sp_panel is a position in the array from Enum.GetValues, which is sorted by value,
            // not the enum value itself; an id past the last member throws.
            Global.SpecialPanel panel = (Global.SpecialPanel)System.Enum.GetValues(typeof(Global.SpecialPanel)).GetValue(id);
            setting.AddNumerator(panel, comboBonusPanelData[i].rate);
        }
        setting.AddNumerator(Global.SpecialPanel.None, 100f - setting.denominator);
        return setting;
    }

    /// <summary>
    /// Everything runs inside the fade-out callback, 0.25 seconds long, so sounds and the bundle
    /// stay loaded until the screen is covered.
    /// </summary>
    void LoadLevel(int levelNo)
    {
        DralaVanFade.StartFadeOut(delegate ()
        {
            foreach (SoundManager.ISoundHandle soundData in soundList)
            {
                soundData.RequestUnload();
            }
            // After unloading, the list is cleared so the handles are released and not unloaded a
            // second time.
            soundList.Clear();
            m_BGCharaAtlas = null;
            if (m_BGCharaAssetBundle != null)
            {
                // The atlas reference is cleared first because the atlas comes from this bundle,
                // which is unloaded with true, so its loaded objects go with it.
                AssetBundleManager.Unload(m_BGCharaAssetBundle, true);
                m_BGCharaAssetBundle = null;
            }

            LoadingManager.LoadLevel(levelNo);

            // Once the next level is requested, this object's coroutines are stopped and the
            // object is deactivated so this scene's game loop does no more work.
            StopAllCoroutines();
            gameObject.SetActive(false);
        }, 0.25f);
    }

    void OnClickExit()
    {
        seCancelData.Play();
        LoadLevel(Scene.Title);
    }

    void ButtonClick()
    {
    }

    /// <summary>
    /// Retry leaves for the ScoreAttack top scene in ScoreAttack, resets in place in Story, and
    /// does nothing in any other mode apart from the sound.
    /// </summary>
    void OnClickRetry()
    {
        seDecideData.Play();
        switch (Global.gameMode)
        {
            case Global.GameMode.ScoreAttack:
                LoadLevel(Scene.SCORE_ATTACK_TOP);
                break;

            case Global.GameMode.Story:
                GameReset();
                break;
        }
    }

    /// <summary>
    /// Resets the game, then yields once so the caller resumes on the next frame.
    /// </summary>
    IEnumerator Retry()
    {
        GameReset();
        yield return null;
    }

    /// <summary>
    /// Serialize済みのデータを一時ファイルに書き出し
    /// </summary>
    IEnumerator SaveBackupApiDataCoroutine(List<BackupApiData> apiList)
    {
        // Each entry's params are serialized to JSON and written to its own temp path before any
        // request goes out, so the data is still on disk if sending does not finish.
        yield return DralaVanFile.Start(
            delegate (DralaVanFile file)
            {
                foreach (BackupApiData data in apiList)
                {
                    file.SaveText(DralaVanFile.Rw.Temp, data.path, MiniJSON.Json.Serialize(data.param), false);
                }
            }
        );
    }

    /// <summary>
    /// APIリストを実行するコルーチン
    /// </summary>
    public static IEnumerator ExecBackupApiCoroutine(List<BackupApiData> apiList)
    {
        // callCount rises once per request and falls in each success callback, so the wait loop
        // below ends only after every request has replied.
        int callCount = 0;
        foreach (BackupApiData data in apiList)
        {
            ++callCount;
            System.Action<object> callback = data.callback;
            if (callback == null)
            {
                // A missing callback is replaced with a no-op so the wrapper below can still run
                // and lower the counter.
                callback = delegate (object o) { };
            }
            ServerAccess.Request(
                data.api,
                data.param,
                delegate (object o)
                {
                    callback.Invoke(o);
                    // The decrement runs after the caller's callback, so data applied in that
                    // callback is already in place when the wait loop exits.
                    --callCount;
                },
                null
            );
        }
        // The error callback passed above is null, so only success replies lower the counter.
        while (callCount > 0)
        {
            yield return null;
        }

        foreach (BackupApiData data in apiList)
        {
            // The temp files are deleted only after every reply has arrived.
            DralaVanFile.Delete(data.path);
        }
    }

    /// <summary>
    /// バックアップファイル対象なのでジェネリック変数使ってはいけません
    /// </summary>
    Dictionary<string, object> MakeGameEndCommonParam()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["user_id"] = Status.instance.userId;
        param["change_chips"] = m_WorkGetChip;
        param["score"] = score;
        param["device_version"] = SystemInfo.operatingSystem;
        // Index 0 is skipped, so the counts sent are for slots 1 to 33.
        param["sp_panel_appear_nums"] = string.Join(",", appearSpecialPanelNums.Skip(1).Select(v => v.ToString()).ToArray());
        int[] aSpPanelIds = new int[34];
        for (int i = 0; i < aSpPanelIds.Length; ++i)
        {
            aSpPanelIds[i] = i;
        }
        // The id list is simply 1 to 33 in order, "1,2,…,33", so each id lines up by position with
        // the count at the same place in sp_panel_appear_nums.
        param["sp_panel_appear_ids"] = string.Join(",", aSpPanelIds.Skip(1).Select(v => v.ToString()).ToArray());  // 0をスキップ
        return param;
    }

    /// <summary>
    /// Writes each log array as a comma-joined string into the given dictionary and returns the
    /// same instance, so callers may ignore the return value. For example, an array {10, 0, 25}
    /// becomes "10,0,25".
    /// </summary>
    Dictionary<string, object> AddScoreLogParam(Dictionary<string, object> param)
    {
        param["panel_delete_num"] = string.Join(",", aLogPanelDeleteNum.Select(i => string.Empty + i).ToArray());
        param["get_score"] = string.Join(",", aLogGetScore.Select(i => string.Empty + i).ToArray());
        param["last_bonus_flag"] = string.Join(",", aLogLastBonusFlag.Select(i => string.Empty + i).ToArray());
        param["matagi_malti"] = string.Join(",", aLogMatagiMulti.Select(i => string.Empty + i).ToArray());
        param["eat_bonus"] = string.Join(",", aLogEatBonus.Select(i => string.Empty + i).ToArray());
        param["all_delete_bonus"] = string.Join(",", aLogAllDeleteBonus.Select(i => string.Empty + i).ToArray());
        return param;
    }

    Dictionary<string, object> MakeScoreAttackEndParam()
    {
        Dictionary<string, object> param = MakeGameEndCommonParam();
        // A new weekly best sets the flag to 1 and is the only case that also attaches the score
        // logs; a tie with weekScore counts as no new best.
        param["hi_score_flag"] = score > Status.instance.weekScore ? 1 : 0;
        if (score > Status.instance.weekScore)
        {
            AddScoreLogParam(param);
        }
        param["play_cd"] = 1;
        return param;
    }

    Dictionary<string, object> MakeStoryEndParam(bool isClear)
    {
        Dictionary<string, object> param = MakeGameEndCommonParam();
        param["hi_score_flag"] = score > Global.stageInfoStatus.highScore ? 1 : 0;

        // Unlike ScoreAttack, Story always attaches the score logs, whatever the high-score flag.
        AddScoreLogParam(param);

        param["area_id"] = area_id;
        param["stage_id"] = Global.stageInfoStatus.stageID;
        param["clear_id"] = isClear ? 1 : 0;
        // The star value comes from the final score and the clear result; the item id list is
        // comma-joined the same way as the score logs.
        param["star"] = ScoreToStar(score, isClear);
        param["continue_num"] = continueNum;  // コンティニューした回数
        param["token"] = Global.spendLifeToken;
        param["item_id"] = string.Join(",", useItemIdLog.Select(i => i.ToString()).ToArray());
        return param;
    }

    /// <summary>
    /// スコアアタック終了APIを叩くコルーチン
    /// </summary>
    IEnumerator SendScoreAttackEndDataApiCoroutine()
    {
        // PlusCount is matched by MinusCount at the end of this coroutine; any path that skips the
        // end would leave the count raised.
        Connecting.PlusCount(0.5f);
        List<BackupApiData> apiList = new List<BackupApiData>(1);

        // The chip count is saved before the request so that the chips gained can be worked out
        // once the response is applied.
        int oldChip = Status.instance.chip;

        apiList.Add(new BackupApiData(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH, "game/scoreattack_end", MakeScoreAttackEndParam(),
            delegate (object o) { Data.SetData(Status.instance, new Data.ScoreAttackEnd(o)); }));
        // Saving and sending run in this order, so the backup file exists before the request and
        // is removed by ExecBackupApiCoroutine only after the reply.
        yield return StartCoroutine(SaveBackupApiDataCoroutine(apiList));
        yield return StartCoroutine(ExecBackupApiCoroutine(apiList));

        Status.instance.ApplyParameter();
        // The gain is new chips minus old, e.g. 120 after and 100 before gives 20; the response
        // must already be applied by ApplyParameter for this to work.
        m_GetChipNum = Status.instance.chip - oldChip;

        Connecting.MinusCount();
    }

    /// <summary>
    /// 時間カウントが有効か否か
    /// </summary>
    bool IsActiveTimeCount()
    {
        // The time count runs only when no panel deletion, time stop, item use or pause is active;
        // any one of these stops it.
        return !isRunningDeletePanel && !isTimeStop && !isExecItem && !isPause;
    }
}
