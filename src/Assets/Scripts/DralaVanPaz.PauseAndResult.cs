/*
 * Drives the pause menu, the fever effects, the end-of-game flow and the continue purchase for the
 * puzzle board held in panels. Pausing hides panels and lines, forwards OnPauseIn/OnPauseOut to
 * registered pausables and swaps the BGM, with the isPause flag guarding both directions. Score
 * attack, and story clears that take the bonus route, first pass through StartLastBonus; it
 * rebuilds the board as a timed bonus round, and when StopLastBonus runs it starts the coroutine
 * stored in stopLastBonusAfterFunc. Story endings then send the stage-end request, work out the
 * chips gained from the change in Status and show the clear or game-over screen, whose buttons
 * load the next scene or start a continue.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public partial class DralaVanPaz : MonoBehaviour
{
    #region ゲームプロセス
    #region ポーズ機能
    /// <summary>
    /// A second start is ignored through isPause. With enablePauseMenu false only the flag is set;
    /// the board, lines, sound and pausables are left as they are.
    /// </summary>
    private void StartPause(bool enablePauseMenu)
    {
        if (isPause)
        {
            return;
        }

        isPause = true;
        if (!enablePauseMenu)
        {
            return;
        }

        // Panel input is locked and back lights turned off before the menu appears; StopPause
        // unlocks input and refreshes the lights before enabling them again.
        PanelTouchLock(true);
        SetEnablePanelBackLights(false);

        //入力バグ防止
        pauseTouchGard.enabled = true;
        // The touch guard enabled just above is cleared only once PauseAnimation stops playing,
        // through WaitPauseAnimCoroutine below.
        pauseBaseBase.gameObject.SetActive(true);
        pauseBase.gameObject.SetActive(true);

        // The first-tutorial flag selects exactly one of the two pause button sets.
        pauseButtonNormal.SetActive(!isFirstTutorial);
        pauseButtonFirstTutorial.SetActive(isFirstTutorial);

        pauseBase.Play("PauseAnimation");
        pauseBack.Play("PauseBackIn");

        // おすすめ
        Global.AnimalId advice_Animal = Global.AnimalId.None;
        // The advice shows the first animal in this fixed order whose favorite food is the current
        // food; if both Cat and Bird like it, Cat is shown. When none matches, advice_Animal stays
        // None and the advice root is hidden.
        Global.AnimalId[] check_animals = new Global.AnimalId[]
		{
			Global.AnimalId.Dog,
			Global.AnimalId.Cat,
			Global.AnimalId.Bird,
			Global.AnimalId.Rabbit,
			Global.AnimalId.Hamster,
		};
        foreach (Global.AnimalId id in check_animals)
        {
            if (IsFavoriteFood(id, currentFood.foodId))
            {
                advice_Animal = id;
                break;
            }
        }

        if (advice_Animal == Global.AnimalId.None)
        {
            //好きなごはんでなければ表示しない
            pauseAdviceRoot.SetActive(false);
        }
        else
        {
            // The sprite name places the enum value, integer-divided by 100, after "panel10", with
            // a fixed "_0001" suffix.
            pauseAdviceRoot.SetActive(true);
            //アニメーション待つと遅い
            pauseAdviceAnimal.spriteName = string.Format("panel10{0}_0001", (int)advice_Animal / 100);
        }

        StartCoroutine(WaitPauseAnimCoroutine(() =>
        {
            //入力バグ防止
            pauseTouchGard.enabled = false;
        }));

        // Null cells are skipped; StopPause shows the same panels and lines again.
        foreach (DralaVanPanel panel in panels)
        {
            if (null != panel)
            {
                panel.gameObject.SetActive(false);
            }
        }
        // RemoveAll also serves as the loop: entries whose IsRemoveEvent is true are dropped
        // without being notified, and the rest get OnPauseIn and stay. StopPause repeats this with
        // OnPauseOut.
        pauseObjectList.RemoveAll((IPauseable p) =>
        {
            if (p.IsRemoveEvent())
            {
                return true;
            }

            p.OnPauseIn();
            return false;
        });
        foreach (DralaVanLine line in useLines)
        {
            line.gameObject.SetActive(false);
        }
        // Stopping by name only affects a coroutine started by its string name, which is how
        // StopPause restarts it.
        StopCoroutine("HurryupCoroutine");

        //SE,BGM止める
        SoundManager.StopBGM(0.0f);
    }

    /// <summary>
    /// Polls once per frame while the pause base plays PauseAnimation, then runs the optional
    /// callback. If the clip is not playing at the first check, the callback runs inside the
    /// StartCoroutine call itself.
    /// </summary>
    private IEnumerator WaitPauseAnimCoroutine(Action callBack)
    {
        while (pauseBase.IsPlaying("PauseAnimation"))
        {
            yield return null;
        }

        if (callBack != null)
        {
            callBack();
        }
    }

    /// <summary>
    /// Mirrors StartPause. Without the menu only the flag is cleared. With it, the BGM is chosen by
    /// priority: time stop over fever over normal. The hurry-up coroutine restarts only outside
    /// time stop, and lines, pausables and panels come back before input unlocks. isPause is
    /// cleared last, so the state reads as paused while all of this runs.
    /// </summary>
    private void StopPause(bool enablePauseMenu)
    {
        if (!isPause)
        {
            return;
        }

        if (!enablePauseMenu)
        {
            isPause = false;
            return;
        }

        if (isTimeStop)
        {
            bgmTimeStopData.Play();
        }
        else if (IsFever())
        {
            bgmFeverData.Play();
        }
        else
        {
            bgmData.Play();
        }

        if (isHurryUp && !isTimeStop)
        {
            StartCoroutine("HurryupCoroutine");
        }

        foreach (DralaVanLine line in useLines)
        {
            line.gameObject.SetActive(true);
        }
        pauseObjectList.RemoveAll((IPauseable p) =>
        {
            if (p.IsRemoveEvent())
            {
                return true;
            }

            p.OnPauseOut();
            return false;
        });

        //パネルを出す
        foreach (DralaVanPanel panel in panels)
        {
            if (null != panel)
            {
                panel.gameObject.SetActive(true);
            }
        }

        if (enablePauseMenu)
        {
            pauseBase.Play("PauseOutAnimation");
            pauseBack.Play("PauseBackOut");
        }

        PanelTouchLock(false);
        UpdatePanelBackLights();
        SetEnablePanelBackLights(true);

        isPause = false;
    }
    #endregion
    #endregion
    #region フィーバー演出
    /// <summary>
    /// Called while fever runs. Every 0.1 s of accumulated time, each left text color moves one
    /// place toward the end and the last wraps to the first; the right text copies the left. For
    /// example, colors [A,B,C] become [C,A,B]. The counter resets to 0, dropping any time past 0.1
    /// s, and the right array must be at least as long as the left.
    /// </summary>
    private void FeverWave()
    {
        feverAnimeCount += Time.deltaTime;
        if (feverAnimeCount >= 0.1f)
        {
            var lastColor = sprFeverLeftText[sprFeverLeftText.Length - 1].color;   //*ラスト色
            for (int i = 0; i < sprFeverLeftText.Length; i++)
            {
                var color = sprFeverLeftText[i].color;
                sprFeverLeftText[i].color = lastColor;
                sprFeverRightText[i].color = lastColor;
                lastColor = color;
            }
            feverAnimeCount = 0f;
        }
    }
    private void EndFeverWave()
    {
        feverAnimeCount = 0f;

        Color32[] cols = new Color32[]
        {
            new Color32(90, 199, 244, 255),
            new Color32(173, 201, 56, 255),
            new Color32(242, 243, 46, 255),
            new Color32(242, 157, 58, 255),
            new Color32(236, 93, 168, 255),
        };    //*終了時に戻る初期色
        // Index i of both text arrays takes cols[i], so the arrays must hold no more than these
        // five entries. This puts back the starting order that FeverWave rotates.
        for (int i = 0; i < sprFeverLeftText.Length; i++)
        {
            sprFeverLeftText[i].color = cols[i];
            sprFeverRightText[i].color = cols[i];
        }
    }


    /// <summary>
    /// Returns true once the time-over sprite animation has stopped, hiding the sprite at that
    /// point. While it still plays, it returns false and leaves the sprite visible, so it can be
    /// polled each frame.
    /// </summary>
    private bool TimeOver()
    {
        if (!timeOverSprite.isPlaying)
        {
            timeOverSprite.gameObject.SetActive(false);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The counter grows by the number of target-rate frames this frame spans, rounded up, so the
    /// flash follows elapsed time rather than the real frame rate.
    /// </summary>
    private void FlashFeverBack()
    {
        //アルファ値算出
        m_FeverBackCount += Mathf.CeilToInt(Application.targetFrameRate * Time.deltaTime);
        // With this factor, a count of 15 gives sin ≈ 1 (full alpha) and a count of 30 gives ≈ 0.
        // Taking the absolute value makes every 30 counts one pulse, which is half a second at a
        // 60 fps target.
        float alpha = 1.0f * Mathf.Sin(0.10471976f * m_FeverBackCount);
        if (alpha < 0.0f)
            alpha = Mathf.Abs(alpha);

        //アルファ値反映
        foreach (var spr in sprFeverBack)
        {
            // Sprites are switched on at first use. FlashEndFeverBack hides them and zeroes their
            // alpha and the counter, so the next fever starts dark at count 0.
            if (!spr.gameObject.activeInHierarchy)
                spr.gameObject.SetActive(true);
            spr.alpha = alpha;
        }
    }

    private void FlashEndFeverBack()
    {
        foreach (var spr in sprFeverBack)
        {
            spr.gameObject.SetActive(false);
            spr.alpha = 0.0f;
        }
        m_FeverBackCount = 0;
    }

    /// <summary>
    /// Uses the same fever back sprites but plays their own animation component instead of the
    /// alpha pulse.
    /// </summary>
    private void FlashPanelFrame()
    {
        foreach (var spr in sprFeverBack)
        {
            spr.gameObject.SetActive(true);
            spr.animation.Play();
        }
    }
    #endregion

    #region 『戻る(上放棄)ボタンを押す』

    /// <summary>
    /// Acts only while paused and while the give-up button animation is not already playing, so
    /// taps during that animation start no second give-up. The lock collider is shown and items are
    /// cleared before scene loading starts.
    /// </summary>
    private void PressedGiveupButton()
    {
        if (isPause && !giveUpButton.isPlaying)
        {
            seCancelData.Play();
            giveUpButton.Play();

            pauseLockCollider.gameObject.SetActive(true);
            ItemManager.ClearItem();

            StartCoroutine(GiveUp(1f));
        }
    }
    #endregion

    #region アイテム放棄
    /// <summary>
    /// Picks the scene at once. Story mode goes to the first tutorial, with every tutorial step
    /// marked skipped, or to stage info; other modes go to the score-attack top.
    /// </summary>
    private IEnumerator GiveUp(float wait)
    {
        if (Global.gameMode == Global.GameMode.Story)
        {
            if (isFirstTutorial)
            {
                TutorialSetup.s_IsSkipAll = true;
                LoadLevel(Scene.FIRST_TUTOR);
            }
            else
            {
                LoadLevel(Scene.STAGE_INFO);
                
            }
        }
        else
        {
            LoadLevel(Scene.SCORE_ATTACK_TOP);
        }

        yield return null;
    }

    /// <summary>
    /// Ignored unless paused. Plays the feedback, then resumes through StopPause with the menu,
    /// which plays the slide-out animations.
    /// </summary>
    private void PressedBackButton()
    {
        if (!isPause)
        {
            return;
        }

        seDecideData.Play();
        pauseBackButton.Play();

        StopPause(true);
    }

    /// <summary>
    /// Places the pause panel one UI-root height below its origin.
    /// </summary>
    private void InitPause()
    {
        pauseBase.transform.localPosition = new Vector3(0, -uiRoot.activeHeight, 0);
    }
    #endregion

    #region 勝敗

    /// <summary>
    /// ステージ選択戻るボタンを押す
    /// </summary>
    private void PressedBackStageSelect()
    {
        // Both clear-result buttons go through PressedBackStage; only the retry flag differs.
        PressedBackStage(false);
    }

    /// <summary>
    /// リトライボタンを押す
    /// </summary>
    private void PressedBackStageInfo()
    {
        PressedBackStage(true);
    }

    /// <summary>
    /// Ignored until the clear result animation has finished. The retry flag is stored globally for
    /// the next scene. When the stage-end response reported story content (storyTalkExist), the
    /// message scene loads; otherwise the first tutorial or stage info loads.
    /// </summary>
    private void PressedBackStage(bool isRetry)
    {
        if (!stageClearResult.IsAnimEnd())
        {
            return;
        }

        seDecideData.Play();
        Global.isStageRetry = isRetry;

        if (storyTalkExist)
        {
            LoadLevel(Scene.MESSAGE);
            return;
        }

        LoadLevel((isFirstTutorial) ? Scene.FIRST_TUTOR : Scene.STAGE_INFO);
    }

    /// <summary>
    /// Items are cleared on every press, even one that comes before the game-over animation ends
    /// and is otherwise ignored. Both game-over handlers load stage info and differ only in
    /// Global.isStageRetry.
    /// </summary>
    private void PressedBackGameOverStageSelect()
    {
        //*非チェックメイトでもアイテムクリアする
        ItemManager.ClearItem();

        if (gameOverResult.IsAnimEnd())
        {
            seDecideData.Play();
            Global.isStageRetry = false;
            LoadLevel(Scene.STAGE_INFO);
        }
    }

    private void PressedBackGameOverStageInfo()
    {
         //*非チェックメイトでもアイテムクリアする
        ItemManager.ClearItem();

        if (gameOverResult.IsAnimEnd())
        {
            seDecideData.Play();
            Global.isStageRetry = true;
            LoadLevel(Scene.STAGE_INFO);
        }
    }

    #endregion

    #region チェックメイト
    /// <summary>
    /// Returns false as soon as a cell holds a sand-glass or change-color special panel, or a panel
    /// starts a chain found by IsCheckmateRecursive. True means no such panel or chain exists, and
    /// an empty board also gives true.
    /// </summary>
    private bool IsCheckmate()
    {
        // 該当パネルが存在するか？
        foreach (DralaVanPanel panel in panels)
        {
            if (panel == null)
            {
                continue;
            }

            switch (panel.specialType)
            {
                case Global.SpecialPanel.SandGlassPanel:
                case Global.SpecialPanel.ChangeColor:
                    {
                        return false;
                    }
            }


            // どのパネルとも繋がっていないか？
            if (!IsCheckmateRecursive(null, panel._x, panel._y))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Searches from (x,y) at most two steps deep. A missing or undeletable cell counts as stuck
    /// (true). Neighbors that are null, the cell itself or the cell just come from are skipped; the
    /// rest are tested with CheckNextPanel against self. At the first level (begin null), a linked
    /// neighbor is searched again with self as begin. At the second level any link returns false,
    /// meaning a run begin → self → neighbor exists.
    /// </summary>
    private bool IsCheckmateRecursive(DralaVanPanel begin, int x, int y)
    {
        DralaVanPanel self = panels[x, y];

        if (null == self)
        {
            return true;
        }

        if (!self.canDelete)
        {
            return true;
        }

        // The 3×3 window is clipped to the array bounds, so edge cells see fewer neighbors; at
        // (0,0) only (0,1), (1,0) and (1,1) are tested.
        for (int i = x - 1; i <= x + 1; i++)
        {
            for (int j = y - 1; j <= y + 1; j++)
            {
                // バッファ外なら何もしない
                if (i < 0 || i >= panels.GetLength(0) || j < 0 || j >= panels.GetLength(1))
                {
                    continue;
                }

                DralaVanPanel panel = panels[i, j];
                // 例え NULL であっても何もしない
                if (panel == null)
                {
                    continue;
                }

                // 出発點なら何もしない
                if (panel == begin || self == panel)
                {
                    continue;
                }

                if (CheckNextPanel(self, panel, 3))
                {
                    if (begin != null)
                    {
                        return false;
                    }
                    else
                    {
                        if (!IsCheckmateRecursive(self, i, j))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    #endregion

    #region スコアアタック戦

    /// <summary>
    /// チップ変更API成功時処理
    /// </summary>
    private void ChangeChipSuccess(object obj)
    {
        // Reads user_chip from the response into Status and refreshes the status display through
        // ApplyParameter.
        Data_base resultData = new Data_base(obj);
        Status.instance.chip = Data.GetInt(resultData, "user_chip");
        Status.instance.ApplyParameter();

    }

    /// <summary>
    /// 各種API失敗
    /// </summary>
    private void Failed(string error)
    {
    }
    #endregion

    #region 個々の終了処理
    /// <summary>
    /// Stores the after-step before the bonus round starts, so StopLastBonus can start it when the
    /// round ends.
    /// </summary>
    private IEnumerator EndScoreAttackCoroutine()
    {
        stopLastBonusAfterFunc = EndScoreAttackAfterCoroutine;
        yield return StartCoroutine(StartLastBonus());
    }

    /// <summary>
    /// Runs once the bonus round has ended. It shows the chips gained and ends every panel. The
    /// effect, jingle and result panel animation start only if the panel is not already active. The
    /// score display starts at 0 and counts up after the panel animation; the End and retry buttons
    /// appear only then, with the record sound if StopLastBonus showed the new-record marker.
    /// </summary>
    private IEnumerator EndScoreAttackAfterCoroutine()
    {
        resultChipScoreLabel.text = m_GetChipNum.ToString(); //int型にしているものを、string型にしている

        //ラストボーナス演出中に生成したドックを削除しておく
        foreach (DralaVanPanel panel in panels)
        {
            if (panel != null)
            {
                panel.GameEndCall();
            }
        }

        if (!resultPanel.activeInHierarchy)
        {
            StartCoroutine(ParticleAutoDestroy(Instantiate(resultSuccessEffect, Vector3.zero, Quaternion.identity) as GameObject));

            jingleResultData.Play();
            resultPanel.SetActive(true);
            resultPanelAnimation.Play();
        }
        ShowResultScore(0);

        while (resultPanelAnimation.isPlaying)
        {
            yield return null;
        }

        yield return StartCoroutine(ProductViewScoreCoroutine(score));

        button.SetActive(true);
        button.GetComponentInChildren<UILabel>().text = "End";
        buttonRetry.SetActive(true);

        if (resultNewRecord.activeInHierarchy)
        {
            seNewRecordData.Play();
        }
    }

    /// <summary>
    /// Either routes through the last-bonus round with EndStorySuccessAfterCoroutine as its
    /// after-step, or starts that after-step directly and ends.
    /// </summary>
    private IEnumerator EndStorySuccessCoroutine()
    {
        bool isPlayLastBonus = (UnityEngine.Random.Range(0, 1) == 1);

        if (isPlayLastBonus)
        {
            stopLastBonusAfterFunc = EndStorySuccessAfterCoroutine;
            yield return StartCoroutine(StartLastBonus());
        }
        else
        {
            StartCoroutine(EndStorySuccessAfterCoroutine());
            yield break;
        }

    }

    /// <summary>
    /// Score per second of play times the remaining bonus seconds, floored; negative remaining time
    /// counts as zero. For example, 12000 points over 60 s with 30 s left gives 200 × 30 = 6000.
    /// Callers pass a playTime of at least 1.
    /// </summary>
    private int CalcClearBonus(float score, float playTime, float bonusTime)
    {
        return Mathf.FloorToInt(score / playTime * Mathf.Max(0, bonusTime));
    }


    private IEnumerator EndStorySuccessAfterCoroutine()
    {
        //ラストボーナス演出中に生成したドックを削除しておく
        foreach (DralaVanPanel panel in panels)
        {
            if (panel != null)
            {
                panel.GameEndCall();
            }
        }

        yield return StartCoroutine("PlayGameClearAnimationCoroutine");

        // The bonus sequence runs only when time is left; at zero the flow goes straight to the
        // results.
        if (0 < gameTime)
        {
            //クリアボーナス演出
            this.clearBonus.gameObject.SetActive(true);
            this.clearBonus.Play("ClearBonusIn");
            while (this.clearBonus.isPlaying)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);

            int clearBonus = 0;
            // Under one second of play, the bonus is extrapolated from its values at 1 s and 2 s.
            // For example, score 1000, 30 s left and 0.5 s played give 29500 and 14250, so
            // floor(15250 × 3.88 + 29500) = 88670.
            if (1.0f <= playGameTime)
            {
                clearBonus = this.CalcClearBonus(score, playGameTime, gameTime);
            }
            else
            {
                int clearBonus1 = CalcClearBonus(score, 1f, gameTime - (1.0f - playGameTime));
                int clearBonus2 = CalcClearBonus(score, 2f, gameTime - (2.0f - playGameTime));
                clearBonus = Mathf.FloorToInt((clearBonus1 - clearBonus2) * 3.88f + clearBonus1);
            }

            float startTime = Mathf.CeilToInt(gameTime);
            float endTime = 0;

            int startScore = score;
            int endScore = score + clearBonus;

            // The count-up lasts the remaining whole seconds, clamped to 15..30 and divided by 15,
            // so 1 to 2 s; 22.3 s left gives 23/15 ≈ 1.53 s. Over that time the score rises to the
            // bonus total while the timer falls to 0 at the same rate.
            float execTime = Mathf.Clamp(startTime, 15f, 30f) / 15.0f;


            Vector3 beginScale = clearBonusScaleTarget.localScale;


            float timeCount = 0;
            while (timeCount < execTime)
            {
                yield return null;
                timeCount += Time.deltaTime;
                float rate = Mathf.Clamp01(timeCount / execTime);
                SetScore(Mathf.FloorToInt(Mathf.Lerp(startScore, endScore, rate)));

                SetGameTime(Mathf.FloorToInt(Mathf.Lerp(startTime, endTime, rate)));

                // The pulse goes from scale 1 up to 1.3 and back six times over the count: rate 0
                // gives 1.0 and rate 1/12 gives 1.3. The z scale is kept, and the original scale
                // is restored after the loop.
                float scale = 1.0f + (Mathf.Sin(12f * Mathf.PI * rate - 0.5f * Mathf.PI) + 1.0f) * 0.15f;
                Vector3 tempScale = beginScale * scale;
                tempScale.z = beginScale.z;

                clearBonusScaleTarget.localScale = tempScale;


            }
            clearBonusScaleTarget.localScale = beginScale;
            SetGameTime(0);

            SetScore(endScore);


            yield return new WaitForSeconds(0.2f);
            this.clearBonus.Play("ClearBonusOut");
            while (this.clearBonus.isPlaying)
            {
                yield return null;
            }

            this.clearBonus.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);
        }


        //結果画面出したらスコアが変わらないようにする
        SoundManager.StopBGM(0.5f);

        // チップ
        m_WorkGetChip += (int)(score * Global.stageInfoStatus.chipRatio);
        // Chips earned are score × the stage chip ratio, truncated and added to the running total;
        // score 12345 with ratio 0.01 adds 123. The stage-end request then sets m_GetChipNum from
        // the change in the player's chips, which the label shows.
        yield return StartCoroutine(StageEndAPICoroutine(true));
        clearChipLabel.text = m_GetChipNum.ToString();

        StatusBar.Access(bar =>
        {
            bar.PlayIn();
        });

        // The clear screen, stars and effects are set up only once. The first ScoreToStar count of
        // star objects are shown, so 2 shows the first two and hides the rest.
        if (!resultClear.activeInHierarchy)
        {
            //星評価
            int starNum = ScoreToStar(score, true);
            for (int i = 0; i < resultClearStars.Length; i++)
            {
                resultClearStars[i].SetActive((i < starNum));
            }

            StartCoroutine(ParticleAutoDestroy(Instantiate(resultSuccessEffect, Vector3.zero, Quaternion.identity) as GameObject));
            StartCoroutine(ParticleAutoDestroy(Instantiate(resultSuccessUfoEffect, Vector3.zero, Quaternion.identity) as GameObject));

            jingleResultData.Play();
            resultClear.SetActive(true);
            //結果アニメーション開始
            stageClearResult.Show(score, m_WorkGetChip, Global.selectAreaType);
        }


    }

    /// <summary>
    /// Same ending steps as the clear path, without the bonus count-up. A checkmate ending first
    /// plays CheckMateCoroutine, then the game-over animation, the stage-end request and the
    /// game-over screen follow.
    /// </summary>
    private IEnumerator EndStoryFailedCoroutine()
    {
        //ラストボーナス演出中に生成したドックを削除しておく
        foreach (DralaVanPanel panel in panels)
        {
            if (panel != null)
            {
                panel.GameEndCall();
            }
        }
        if (isCheckmate)
        {
            yield return StartCoroutine(CheckMateCoroutine());
        }
        yield return StartCoroutine("PlayGameOverAnimationCoroutine");

        //結果出したからスコアが変わらないように
        SoundManager.StopBGM(0.5f);

        // チップ
        m_WorkGetChip += (int)(score * Global.stageInfoStatus.chipRatio);
        yield return StartCoroutine(StageEndAPICoroutine(false));
        gameoverChipLabel.text = m_GetChipNum.ToString();

        StatusBar.Access(bar =>
        {
            bar.PlayIn();
        });

        if (!resultGameOver.activeInHierarchy)
        {
            jingleGameOverData.Play();
            resultGameOver.SetActive(true);

            // The stage decides between the continue and no-continue button sets. In a checkmate
            // the continue button is still shown but disabled, with a darker cube-count color. The
            // cost shows two digits, so 5 shows "05".
            bool isContinue = Global.stageInfoStatus.canContinue;

            gameOverButtonsContinue.SetActive(isContinue);
            gameOverButtonsNoContinue.SetActive(!isContinue);

            if (isContinue)
            {
                bool isDisableContinue = false;

                if (this.isCheckmate)
                {
                    isDisableContinue = true;
                }
                continueCubeNumLabel.text = Global.stageInfoStatus.continueCubeNum.ToString("00");

                if (isDisableContinue)
                {
                    continueButton.isEnabled = false;
                    continueCubeNumLabel.color = new Color32(21, 57, 21, 255);
                }
                else
                {
                    continueCubeNumLabel.color = new Color32(33, 112, 48, 255);
                }
                continueButtonDisableSprite.SetActive(isDisableContinue);
            }

            //結果アニメーション開始
            StartCoroutine(gameOverResult.Show(score, m_WorkGetChip, ContinueFunc));

        }
    }

    /// <summary>
    /// Given to the game-over result as its continue callback; it acts like pressing the continue
    /// button.
    /// </summary>
    private void ContinueFunc()
    {
        PressedContinueButton();
    }

    /// <summary>
    /// らっき～☆ぼたん
    /// </summary>
    private void PressedContinueButton()
    {
        // When the player has fewer cubes than the continue costs, the purchase dialog opens
        // instead. After a purchase the dialog only closes, so continuing takes another press.
        seDecideData.Play();

        // キューブ不足なら、購入ダイアログを表示
        if (Status.instance.cube < Global.stageInfoStatus.continueCubeNum)
        {
            StartCoroutine(BuyContinueCubeCoroutine());
            return;
        }

        StartCoroutine(ContinueCoroutine());
    }

    /// <summary>
    /// キュープラス
    /// </summary>
    private IEnumerator BuyContinueCubeCoroutine()
    {
        // ショップリスト取得
        Data_cubeShop[] cubeDataList = null;
        Data_cubeShop useCubeData = null;
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["usr_user_id"] = Status.instance.userId;
        // Chooses the lowest-priced shop product whose cube count is strictly above the continue
        // cost. With a cost of 10, a 10-cube product does not qualify, while 12- and 30-cube ones
        // do and the cheaper one is picked. The coroutine waits until the response handler has set
        // that choice.
        ServerAccess.Request("shop/cubeShopList", param, obj =>
        {
            Dictionary<string, object> res = obj as Dictionary<string, object>;
            cubeDataList = (res["cube_shop_list"] as List<object>)
                            .Select(_ => new Data_cubeShop(_)).ToArray(); // キューブデータを取得
            foreach (Data_cubeShop data in cubeDataList)
            {
                if (Global.stageInfoStatus.continueCubeNum < data.product_add_cube)
                {
                    if (useCubeData == null || data.product_price < useCubeData.product_price)
                    {
                        useCubeData = data;
                    }
                }
            }
        }, null);
        while (useCubeData == null)
        {
            yield return null;
        }

        // キュープラスダイアログ表示
        BuyContinueCubeDialog.eResult dialogResult = BuyContinueCubeDialog.eResult.Unknown;
        m_BuyContinueCubeDialog.SetHaveCubeNum(Status.instance.cube);
        m_BuyContinueCubeDialog.SetBuyCubeData(useCubeData);
        yield return m_BuyContinueCubeDialog.Open((state) =>
        {
            dialogResult = state;   // 決定 / キャンセルを受け取る
        });

        // Loops over dialog results. Cancel closes the dialog and ends. Apply buys the chosen
        // product code, passing every shop product code. On success the dialog closes and the
        // coroutine ends; on failure the result is reset to Unknown, so the open dialog waits for
        // another choice. Any other result ends without closing.
        while (true)
        {
            // 結果 ダイアログクローズ待ち
            while (dialogResult == BuyContinueCubeDialog.eResult.Unknown)
            {
                yield return null;
            }
            switch (dialogResult)
            {
                // キャンセル
                case BuyContinueCubeDialog.eResult.Cancel:
                    {
                        seCancelData.Play();

                        yield return m_BuyContinueCubeDialog.Close();   // 決定で複数回実行されてしまうので、決定で実行
                    }
                    yield break;

                // 決定
                case BuyContinueCubeDialog.eResult.Apply:
                    {
                        seDecideData.Play();

                        string[] productIds = new string[cubeDataList.Length];
                        for (int i = 0; i < cubeDataList.Length; ++i)
                        {
                            productIds[i] = cubeDataList[i].product_code;
                        }

                        //購入処理はモーダル表示中にできなくしとく
                        int billingResult = -1;
                        // The first callback stores the server's cube count in Status. The other
                        // two set billingResult, which the loop below polls, with −1 meaning still
                        // pending.
                        Billing.BuyItem(productIds, useCubeData.product_code, useCubeData.product_price, (usr_cube, add_cube) =>
                        {
                            Status.instance.cube = (int)usr_cube;
                            Status.instance.ApplyParameter();
                        }, () =>  // 成功時
                        {
                            billingResult = 1;
                        }, () =>  // 失敗時
                        {
                            billingResult = 0;
                        });
                        while (billingResult == -1)
                        {
                            yield return null;
                        }

                        // 成功
                        if (billingResult == 1)
                        {
                            yield return m_BuyContinueCubeDialog.Close();
                            yield break;
                        }

                        // 失敗
                        else if (billingResult == 0)
                        {
                            dialogResult = BuyContinueCubeDialog.eResult.Unknown;   // ダイアログを閉じない
                        }
                    }
                    break;

                default:
                    yield break;
            }
        }

    }

    /// <summary>
    /// ラッキー☆ボタン押して続けるよ
    /// </summary>
    private IEnumerator ContinueCoroutine()
    {
        // If the server rejects the continue, nothing changes and the game-over screen stays. On
        // success, play resumes: animations and favorite-food effects, status bar out and normal
        // BGM. The continue count goes up by one, the game flags are reset, the timer is set and a
        // new turn starts.
        bool isSuccessContinue = false;
        yield return StartCoroutine(CallContinueApiCoroutine(result => isSuccessContinue = result));
        if (isSuccessContinue)
        {
            //*ゲームオーバー画面閉じて効果音演出して再開
            resultGameOver.SetActive(false);

            foreach (DralaVanCharacter chara in noFeverCharaList)
            {
                chara.PlayAnim();
            }
            foreach (DralaVanPanel panel in panels)
            {
                if (panel != null && IsFavoriteFood(panel.animal, currentFood.foodId))
                {
                    panel.PlayGoodAnimalEffect();
                }
            }

            StatusBar.Access(bar =>
            {
                bar.PlayOut();
            });

            bgmData.Play();

            continueNum++;

            isGameStart = true;
            isGameEnd = false;

            // The timer is capped by gameTimeMax; a continue value of 30 with a max of 20 gives 20
            // s.
            SetGameTime(Mathf.Min(Global.stageInfoStatus.continueParam , gameTimeMax));

            TurnStart();

        }
    }

    /// <summary>
    /// Sends the user, area and stage ids and waits for the response. It stores the returned cube
    /// count, then reports result == 1 through the callback.
    /// </summary>
    private IEnumerator CallContinueApiCoroutine(Action<bool> callback)
    {
        // お試しAPI
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["usr_user_id"] = Status.instance.userId;
        param["area_id"] = area_id;
        param["stage_id"] = Global.stageInfoStatus.stageID;
        bool isSuccessContinue = false;
        bool isApiEnd = false;
        ServerAccess.Request("Game/doContinue", param, success =>
        {
            Data.DoContinue result = new Data.DoContinue(success);
            isSuccessContinue = result.result == 1;
            isApiEnd = true;
            Status.instance.cube = result.user_cube;        // キューブ
            Status.instance.ApplyParameter();
        },
        null);

        while (!isApiEnd)
        {
            yield return null;
        }

        callback(isSuccessContinue);

    }

    #endregion

    #region ラストボーナス
    /// <summary>
    /// Plays the banner, then ends each current panel and queues it in usePanels for deletion.
    /// Timing groups 0..7 are dealt in turn and then shuffled, so with 20 panels groups 0–3 get
    /// three panels and 4–7 get two, in random order.
    /// </summary>
    private IEnumerator StartLastBonus()
    {
        yield return StartCoroutine(AnimeLastBonus());
        isLastBonus = true;

        feverCountDogs.gameObject.SetActive(false);
        foreach (DralaVanPanel panel in panels)
        {
            if (panel != null)
            {
                panel.GameEndCall();
                usePanels.Add(panel);
            }
        }

        if (usePanels.Count > 0)
        {
            //使用パネルのエフェクトタイミングをずらす
            var usingPanelTimingList = new List<int>();
            for (int i = 0; i < usePanels.Count; ++i)
            {
                usingPanelTimingList.Add(i % 8);
            }
            usingPanelTimingList = ShuffleArray<int>(usingPanelTimingList);
            for (int i = 0; i < usingPanelTimingList.Count; ++i)
            {
                usePanels[i].selectNo = usingPanelTimingList[i];
            }

            yield return StartCoroutine(DeleteUsePanels(false, true, false));


        }


        // The bonus round is always time-limited: 10 s plus one per countOkawariPanelDelete, so 5
        // gives 15 s. Fever, combo, selection and work score are reset before the new board.
        restricType = Global.RestrictType.Time;
        float newGameTime = 10 + countOkawariPanelDelete * 1;
        gameTimeMax = newGameTime;
        endCheck = new TimeLimit(this, newGameTime);
        SetGameTime(gameTimeMax);

        restoreLimit = CONST_DISP_SCORE_MAX;
        fever = null;
        SetFeverCount(0);

        panelSlideWaitTime = 0.0f;
        ResetWorkScore();
        TurnEnd();

        lastPanel = null;
        firstPanel = null;
        pressPanel = null;
        pressTime = 0.0f;
        m_Combo = 0;
        appearPanels = new AppearPanelIdLastBonus(containedAnimals.ToArray());

        // Every grid cell gets a new panel from the bonus generator built from containedAnimals,
        // so the final loop calls GameStartCall with no null check.
        for (int x = 0; x < CONST_NUM_X; x++)
        {
            for (int y = 0; y < CONST_NUM_Y; y++)
            {
                //*ステージ戻し関数での再設置と同じように
                DralaVanPanel panel = CreatePanel(appearPanels.GetNextPanelId(x, y, 0), true);
                panel._x = x;
                panel._y = y;
                panel.transform.localPosition = CalcPanelPos(x, y);
                panels[x, y] = panel;
            }
        }
        yield return StartCoroutine(ShowPanel());

        isGameStart = true;
        isGameEnd = false;

        TurnStart();

        // ウェーブする
        foreach (DralaVanCharacter chara in noFeverCharaList)
        {
            chara.PlayAnim();
        }

        lastBonusObject.SetActive(true);

        // Started by name, so it can be stopped the same way.
        StartCoroutine("ScoreMoveCoroutine");

        foreach (DralaVanPanel panel in panels)
        {
            panel.GameStartCall(this);
        }
    }

    /// <summary>
    /// Starts a 0.5 s BGM fade and waits until animal is null. Score attack then adds chips, shows
    /// the new-record marker when the score beats the weekly best and sends the end data; story
    /// mode adds nothing here. TimeOver hides the time-over sprite if its animation has ended, and
    /// then the stored after-step starts.
    /// </summary>
    private IEnumerator StopLastBonus()
    {
        lastBonusObject.SetActive(false);

        //動物の動きが終わってから、終了処理始める
        SoundManager.StopBGM(0.5f);

        while (null != animal)
        {
            yield return null;
        }

        switch (Global.gameMode)
        {
            case Global.GameMode.ScoreAttack:
                {
                    m_WorkGetChip += (int)(score * Global.stageInfoStatus.chipRatio);
                    if (Status.instance.weekScore < score)
                    {
                        resultNewRecord.SetActive(true);
                    }
                    yield return StartCoroutine(SendScoreAttackEndDataApiCoroutine());
                }

                break;
            case Global.GameMode.Story:
                break;
        }
        TimeOver();



        if (null != stopLastBonusAfterFunc)
        {
            StartCoroutine(stopLastBonusAfterFunc());
        }
    }
    #endregion
    #region チャンネルデータ
    /// <summary>
    /// Raises the Connecting count around the request. The single story_end request goes through
    /// the backup path: the list is saved, then executed. The response handler copies the data into
    /// Status and sets storyTalkExist for PressedBackStage. m_GetChipNum is the chip difference
    /// across the call, so 500 before and 620 after gives 120.
    /// </summary>
    private IEnumerator StageEndAPICoroutine(bool isClear)
    {
        Connecting.PlusCount(0.5f);

        List<BackupApiData> apiList = new List<BackupApiData>(1);

        int oldChip = Status.instance.chip;
        apiList.Add(
            new BackupApiData(
                    Global.TEMP_GAME_STORY_END_PARAM_PATH,
                    "game/story_end",
                    MakeStoryEndParam(isClear),
                    (o) =>
                    {
                        Data.StoryEnd result = new Data.StoryEnd(o);
                        Data.SetData(Status.instance, result);
                        storyTalkExist = result.story_exist != 0;
                    }
            )
        );

        yield return StartCoroutine(SaveBackupApiDataCoroutine(apiList));
        yield return StartCoroutine(ExecBackupApiCoroutine(apiList));

        Status.instance.ApplyParameter();

        m_GetChipNum = Status.instance.chip - oldChip;
        Connecting.MinusCount();
    }



    /// <summary>
    /// Replaces the player's item list with the response, read as a list of items, and waits until
    /// it arrives.
    /// </summary>
    private IEnumerator CallGetItemListApiCoroutine()
    {
        bool isApiEnd = false;
        // お試しAPI
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["user_id"] = Status.instance.userId;
        ServerAccess.Request("user/getItemList", param, (obj) =>
        {
            Status.instance.itemList = (obj as List<object>)
                                    .Select(_ => new Data_user_item(_)).ToList(); // アイテムリストを取得
            isApiEnd = true;
        },
        null);

        while (!isApiEnd)
        {
            yield return null;
        }
    }
    #endregion

    #region ラストボーナス演出
    /// <summary>
    /// Plays the last-bonus animation and returns when it stops.
    /// </summary>
    IEnumerator AnimeLastBonus()
    {
        objLastBonus.Play();
        while (objLastBonus.isPlaying)
        {
            yield return null;
        }
    }

    #endregion
    #region ユーティリティ
    /// <summary>
    /// パネルを表示する条件か
    /// </summary>
    /// <returns></returns>
    private bool CheckCreateSpecialPanel(int deleteNum)
    {
        // True only while fewer panels have been restored than restoreLimit and deleteNum reaches
        // at least one threshold. Because any threshold is enough, the smallest decides: with
        // thresholds {5, 8}, 6 deleted gives true and 4 gives false.
        if(restorePanelCount < restoreLimit)
        {
            for (int i = 0; i < createSpecialPanelDeleteNumList.Length; i++)
            {
                if (deleteNum >= createSpecialPanelDeleteNumList[i])
                {
                    return true;
                }

            }

        }
        return false;
    }
    #endregion
}
