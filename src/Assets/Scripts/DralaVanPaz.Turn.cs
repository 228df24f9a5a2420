/*
 * Runs the turn that follows a confirmed panel selection and recovers the board when no move is
 * left. NextPanels locks touch, starts fever-gauge effects alongside the panel drop, deletes the
 * selection and scores it, and starts, continues or ends fever. It then refills the board, clears
 * spark and fall panels, spends a turn, applies scheduled replacement panels and checks for
 * checkmate before input reopens. Checkmate recovery either rebuilds the grid or shuffles movable
 * panels and forces a three-panel chain with MakeThreeCombo, FindCanPutPanels and ReplacePanel.
 * All steps share usePanels, the panels grid, the work score and the isRunningDeletePanel flag.
 */
using UnityEngine;
using System;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using static Data;

public partial class DralaVanPaz : MonoBehaviour
{
	/// <summary>
	/// メインループ処理
	/// </summary>
	/// <returns></returns>
    IEnumerator NextPanels() {
		// Reset the selection-length display on both animators so it no longer shows the previous
		// drag; each is touched only while active in the hierarchy.
		if ( feverCountDogs.gameObject.activeInHierarchy ) {
			feverCountDogs.SetInteger( animatorLineLengthID, 0 );
		}
		if ( feverExecDogs.gameObject.activeInHierarchy ) {
			feverExecDogs.SetInteger( animatorLineLengthID, 0 );
		}
		SetSelectNumActive( false );

		// チュートリアル終了
		if ( tutorial != null ) {
			tutorial.StepEnd();
		}

		// With no pressed panel the coroutine stops here, after the tutorial step has already been
		// ended.
		if( pressPanel == null ) {
			yield break;
		}

		// isRunningDeletePanel, the touch lock and the disabled back lights stay in force for the
		// whole turn and are only lifted near the end.
		isRunningDeletePanel = true;
		PanelTouchLock( true );
		SetEnablePanelBackLights( false );

		// Capture the press position now, because lastPanel is cleared later; localPressPos is
		// where the score text for this turn appears.
		tempPressPos = lastPanel.myTransform.position;
		Vector3 localPressPos = lastPanel.myTransform.localPosition;

		// Taken before deletion so the all-delete bonus uses the selection size as it was when the
		// turn began.
		var userSelectLength = usePanels.Count;

		// A non-null value doubles as a flag: during fever it means a continue was started,
		// outside fever it means the gauge rose; the branch after deletion waits on it.
		YieldInstruction waitFeverGaugeExec = null;
		if ( isLastBonus == false && isGameStart && Global.stageInfoStatus.isEnableFever ) {
			if ( IsFever() ) {
				if ( DoContinueFever( selectPanelNum ) ) {
					waitFeverGaugeExec = StartCoroutine( FeverContinueCoroutine() );
				}
			} else {
				int feverGaugeUpCount = CalcFeverGaugeUpCount( selectPanelNum );
				if ( feverGaugeUpCount > 0 ) {
					// 選択数表記を出す
					waitFeverGaugeExec = StartCoroutine( FeverGaugeUpCoroutine( feverGaugeUpCount ) );
				}
			}
		}

		pressPanel = null;
		pressTime = 0.0f;

		// Started by name, which is the only form Unity's StopCoroutine(string) can stop.
		yield return StartCoroutine( "MoveDown" );

		if ( Global.stageInfoStatus.isEnableFever ) {
			if ( isLastBonus == false ) {
				if ( IsFever() == false ) {
					int feverGaugeUpCount = CalcFeverGaugeUpCount( selectPanelNum );
					if ( feverGaugeUpCount > 0 ) {
						// The decide sound is picked by gauge step, so a count of 1 plays element
						// 0 and the list needs an entry for the largest count.
						seFeverGaugeUpDecideList[ feverGaugeUpCount - 1 ].Play();
					}
				}
			}
		}

		// Spark panels in the selection pulse for 0.5 s: fb = 1 + 0.5 × 4(go − go²), so at 0.25 s
		// go is 0.5 and fb peaks at 1.5, while at 0 s fb is 1. Once time reaches 0.5 the branch is
		// skipped, fb stays 1 for the last frame, and returning false ends the mini coroutine.
		List<DralaVanPanel> actionPanels = usePanels.Where( p => p.specialType == Global.SpecialPanel.Spark ).ToList();
		if ( actionPanels.Count > 0 ) {
			float time = 0f;
			StartMiniCoroutine( () => {
				time += Time.deltaTime;
				float fb = 1f;
				if ( time < 0.5f ) {
					float go = time / 0.5f;
					go = (go - go * go) * 4f;
					fb += go * 0.5f;
				}
				foreach ( DralaVanPanel hp in actionPanels ) {
					hp.SetSize( fb );
				}
				return time < 0.5f;
			} );
			seSparkCreateConfirmData.Play();
		}

		if( IsFever() ) {

			int selectNo = usePanels.Count;

			int selectCount = usePanels.Count;
			for( int i = 0 ; i < selectCount; i ++ ) {

				// Each selected panel is checked one after another, each check finishing before
				// the next starts; the selection count is passed as both selectNo and selectCount.
				yield return StartCoroutine( CheckFeverBlock( usePanels[i]._x , usePanels[i]._y , selectNo, selectCount, 3 ) );
			}


			// Fever score counts only panels the fever check collected that can be deleted and are
			// not HP panels.
			AddWorkScore( GetFeverScore( feverUsePanels.Count( p => p.canDelete && !p.isHpPanel ) ) );
		}

		AddUsePanelsWater();

		BeginDeletePanelColor();

		// A single-panel special touch does not use up a time-stop move; every other deletion
		// does.
		if ( usePanels.Count != 1 || !CheckTouchUseSpecialPanel( usePanels[ 0 ] ) ) {
			AddTimeStopMovePossibleCount( -1 );
		}

		// タッチした回数を足す
		dragCount++;

		yield return StartCoroutine( DeleteUsePanels( true , false , false ) );

		if ( IsAllDelete() ) {
			// The bonus is add_min_score plus add_multi_score per selected panel; with 1000 and
			// 100 and five panels it adds 1500.
			int allDeleteBonus = allDeleteBonusData.add_min_score + userSelectLength * allDeleteBonusData.add_multi_score;
			AddWorkScore( allDeleteBonus );
			// One entry is logged for every deletion pass, 0 when the board was not cleared, so
			// the log stays aligned with the passes.
			aLogAllDeleteBonus.Add( allDeleteBonus );
			allDeleteNum++;

			if( Global.gameMode == Global.GameMode.Normal ) {
				sePanelDeleteAllData.Play();
			} else {
				sePanelEasyDeleteAllData.Play();
			}
			allEraceAnim.gameObject.SetActive( true );
			allEraceAnim.Play();

			// Polls once per frame until the all-clear animation stops, then hides it.
			while ( allEraceAnim.isPlaying ) {
				yield return null;
			}
			allEraceAnim.gameObject.SetActive( false );
		}
		else {
			aLogAllDeleteBonus.Add( 0 );
		}

		if ( IsFever() ) {
			// フィーバー中なら
			if ( checkDeleteSpecialPanel == false ) {
				if ( waitFeverGaugeExec != null ) {
					// コンティニュー
					++continueFeverCount;
					yield return waitFeverGaugeExec;
				} else {
					// フィーバー終了
					EndFever();
				}
			}
		} else {
			if ( waitFeverGaugeExec != null ) {
				// The gauge coroutine must finish before feverCount is read, because it raises the
				// count partway through.
				yield return waitFeverGaugeExec;
				// フィーバーゲージの実行結果、MAXだったら。
				if ( feverCount >= CONST_START_FEVER_COUNT ) {
					StartFever();
				}
			}
		}

		// The turn's work score times the color-cross multiplier, truncated: 1234 × 1.5 gives
		// 1851. The multiplier is reset to 1 only after the refill.
		int tempAdd = (int)(GetWorkScore()*scoreMultiColorCross);

		StartCoroutine( ShowGetScoreText( tempAdd , localPressPos , 0f ) );
		AddScore(tempAdd, selectPanelNum, false );

		// Board exchange shrinks every panel over panelHideTime, releases all of them and clears
		// the grid, so the refill builds a new board. The loop yields before measuring, so the
		// first scale is applied one frame after the start.
		if ( Global.stageInfoStatus.isBoardExchange ) {
			foreach ( var panel in panels ) {
				if ( panel == null ) {
					continue;
				}
				panel.StopAllEffect();
			}
			float startTime = Time.time;
			float rate = 0.0f;
			while ( rate < 1f ) {
				yield return null;
				rate = ( Time.time - startTime ) / panelHideTime;
				//フィニッシュ演出をせずに作り直ししているので気持ち悪いので遅らせる
				float scale = Mathf.Max( 0.0f , 1f - PanelHideEasing( Mathf.Clamp01( rate ) ) );
				foreach ( var panel in panels ) {
					if ( panel == null ) {
						continue;
					}
					panel.SetSize( scale );
				}
			}
			for ( int y = 0 ; y < 7 ; y++ ) {
				for ( int x = 0 ; x < 6 ; x++ ) {
					if ( panels[ y , x ] == null ) {
						continue;
					}
					ReleasePanel( panels[ y , x ] );
					panels[ y , x ] = null;
				}
			}
		}

		// Cleared only after the fever score has been counted from it.
		feverUsePanels.Clear();

		yield return StartCoroutine( MakeEmptyPanels() );

		scoreMultiColorCross = 1f;

		ResetWorkScore();
		m_Combo = 0;
        lastPanel = null;

		if( Global.stageInfoStatus.isEnableSpark ) {
			
			// One panel waiting in any of the three spark-wait states is enough to run the spark
			// deletion over the whole board, so the scan stops at the first one found.
			bool isExecSpark = false;
			foreach ( var panel in panels ) {
				if ( panel == null ) { continue; }
				switch (panel.specialType) {
				case Global.SpecialPanel.SparkWait1:
				case Global.SpecialPanel.SparkWait2:
				case Global.SpecialPanel.SparkWait3:
					isExecSpark = true;
					break;
				}
				if ( isExecSpark ) {
					break;
				}
			}
			if ( isExecSpark ) {
				yield return StartCoroutine( DeleteSparkPanels() );
			}

		}
		// Runs after the refill and spark step so fall panels brought into row 0 by them are
		// cleared in the same turn.
		yield return StartCoroutine( DeleteFallPanels() );

		// 次プレイ
		switch ( restricType ) {
		case Global.RestrictType.Turn:
			// On turn-limited stages each turn spends one unit of gameTime and advances
			// playGameTime, which InsertReplacePanel compares with appear_time.
			SetGameTime( gameTime - 1f );
			playGameTime++;
			break;
		}
		if ( Global.stageTypeData.replace_panel != null ) {
			yield return StartCoroutine( InsertReplacePanel( Global.stageTypeData.replace_panel ) );
		}
		if ( Global.gameMode == Global.GameMode.Story ) {
			// Story mode only: a checkmate result hands control to the branch chosen by
			// checkMateType.
			isCheckmate = IsCheckmate();
			if ( isCheckmate ) {
				yield return StartCoroutine( CheckMateBranch( checkMateType ) );
			}
		}

		if ( tutorial != null ) {
			tutorial.StepBegin();
		}

		if ( isGameStart ) {
			TurnStart();
        }

		foreach ( var panel in panels ) {
			if ( panel != null ) {
				panel.SetPressMode();
			}
		}

		// Input-facing state is restored only after every awaited step above has finished.
		isRunningDeletePanel = false;

		foreach( var panel in panels )
		{
			if( panel == null ) { continue; }
			// -1 marks a panel as unselected, the same value CancelPressPanels uses.
			panel.selectNo = -1;
		}

		UpdatePanelBackLights();
		EndDeletePanelColor();
    }

	private IEnumerator SelectNumToFeverGaugeCoroutine( float rotSpeed )
	{
		// The effect is a copy of the select-count flash, created once, parented next to the panel
		// root and reused by later calls.
		if ( m_SelectNumToFeverGaugeEffect == null ) {
			m_SelectNumToFeverGaugeEffect = Instantiate( m_SelectPanelNumFlashTrans ) as Transform;
			m_SelectNumToFeverGaugeEffect.parent = panelRoot.parent;
		}

		m_SelectNumToFeverGaugeEffect.position = m_SelectPanelNumFlashTrans.position;
		m_SelectNumToFeverGaugeEffect.localScale = m_SelectPanelNumFlashTrans.localScale;
		m_SelectNumToFeverGaugeEffect.localRotation = m_SelectPanelNumFlashTrans.localRotation;
		m_SelectNumToFeverGaugeEffect.gameObject.SetActive( true );

		Vector3 startPos = m_SelectNumToFeverGaugeEffect.position;
		Vector3 endPos = m_FeverRoot.transform.position;

		Vector3 startScale = m_SelectNumToFeverGaugeEffect.localScale;

		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>( 0, 0.5f, ( rate ) => {

			// Squaring rate eases the flight in: a rate of 0.5 becomes 0.25, so the effect starts
			// slowly and speeds toward the gauge while shrinking to zero.
			rate = Mathf.Pow( rate, 2.0f );

			m_SelectNumToFeverGaugeEffect.position = Vector3.Lerp( startPos, endPos, rate );

			m_SelectNumToFeverGaugeEffect.localScale = Vector3.Lerp( startScale, Vector3.zero, rate );

			// rotSpeed is in degrees per second, so the spin scales with frame time.
			m_SelectNumToFeverGaugeEffect.Rotate( 0, 0, rotSpeed * Time.deltaTime );
		} ) );

		m_SelectNumToFeverGaugeEffect.gameObject.SetActive( false );
	}

	/// <summary>
	/// Plays the fever-continue sequence in order: fly the count into the gauge, flash the gauge,
	/// swap "FEVER" for "CONTINUE", hold 1.5 s, then swap back.
	/// </summary>
	private IEnumerator FeverContinueCoroutine() {

		yield return StartCoroutine( SelectNumToFeverGaugeCoroutine( CONST_POS_X_RIGHT_LIMIT_COUNT_TEXT ) );

		seFeverGaugeFlashList[5].Play();
		yield return StartCoroutine( FeverGaugeFlashCoroutine() ); // フィーバーゲージを１回白く光らせる

		yield return StartCoroutine( ContinueFeverInCoroutine() ); // 「FEVER」がスライドアウトし、「CONTINUE」が出てくる

		yield return new WaitForSeconds( 1.5f);

		yield return StartCoroutine( ContinueFeverOutCoroutine() ); // 「CONTINUE」がスライドアウトし、「FEVER」が出てくる
	}

	private IEnumerator FeverGaugeUpCoroutine( int feverGaugeUpCount ) {

		// The spin grows with the gauge gain: 90 degrees per second for each step, so a gain of 2
		// spins at 180.
		yield return StartCoroutine( SelectNumToFeverGaugeCoroutine( 90 * feverGaugeUpCount ) );

		seFeverGaugeFlashList[0].Play();
		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>( 0, 0.25f, ( rate ) => {
			feverWhite.alpha = rate;
		} ) );

		// フィーバーゲージ増加
		SetFeverCount( feverCount + feverGaugeUpCount );

		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>( 0, 0.25f, ( rate ) => {
			feverWhite.alpha = 1 - rate;
		} ) );
	}
	/// <summary>
	/// "CONTINUE" slides from +CONST_FEVER_TEXT_MOVE_SIZE to 0 while "FEVER" moves from 0 to the
	/// negative offset.
	/// </summary>
	private IEnumerator ContinueFeverInCoroutine() {
		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>(0, 0.5f, (rate) => {
			Vector3 localPos = feverContinueNode.localPosition;
			localPos.x = ( 1.0f - rate ) * CONST_FEVER_TEXT_MOVE_SIZE;
			feverContinueNode.localPosition = localPos;

			localPos = feverTextNode.localPosition;
			localPos.x = rate * -CONST_FEVER_TEXT_MOVE_SIZE;
			feverTextNode.localPosition = localPos;
		} ));
	}
	/// <summary>
	/// The reverse swap: "CONTINUE" leaves to the negative side and "FEVER" comes back from the
	/// positive side to 0.
	/// </summary>
	private IEnumerator ContinueFeverOutCoroutine() {
		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>( 0, 0.5f, ( rate ) => {
			Vector3 localPos = feverContinueNode.localPosition;
			localPos.x = rate * -CONST_FEVER_TEXT_MOVE_SIZE;
			feverContinueNode.localPosition = localPos;

			localPos = feverTextNode.localPosition;
			localPos.x = ( 1.0f - rate ) * CONST_FEVER_TEXT_MOVE_SIZE;
			feverTextNode.localPosition = localPos;
		} ) );
	}
	private IEnumerator FeverGaugeFlashCoroutine() {
		yield return StartCoroutine( Piyo.Coroutine.RateTime<int>( 0, 0.5f, ( rate ) => {
			// sin(rate × π) is 0 at both ends and 1 at rate 0.5, giving a single flash.
			feverWhite.alpha = Mathf.Sin( rate * Mathf.PI );
		} ) );
	}


    /// <summary>
    /// 詰みから派生した処理
    /// </summary>
    /// <returns></returns>
    IEnumerator CheckMateBranch( int type ) {
		// A stage success check takes priority, so nothing is recovered once the stage is won.
		if ( successCheck.Check() ) {
			yield break;
		}
		switch ( type ) {
		// Type 0 does nothing, leaving isCheckmate set.
		case 0:
			// ゲームオーバー
			break;
		case 1:
			// 詰み以前に再生成
			isCheckmate = false;
			isRunningDeletePanel = false;
			// CheckMateCoroutine runs alongside the rebuild and is not awaited.
			StartCoroutine( CheckMateCoroutine() );
			ResetPanels();

			yield return StartCoroutine( ShowPanel() );

			// ResetPanels leaves no cell empty, so every panel receives CreateAfterCall.
			foreach ( var panel in panels ) {
				panel.CreateAfterCall( this );
			}
			break;
		// Type 2 shuffles only movable panels that are not fall panels, and needs at least three
		// of them to build a chain.
		case 2:
			List<DralaVanPanel> shufflePanels = new List<DralaVanPanel>();
			for ( int i = 0 ; i < panels.GetLength( 0 ) ; i++ ) {
				for ( int j = 0 ; j < panels.GetLength( 1 ) ; j++ ) {
					if ( panels[ i , j ] != null &&
						 !panels[ i , j ].isPositionFix &&
						 panels[ i , j ].specialType != Global.SpecialPanel.Fall ) { // パネルシャッフル対象ならば
						shufflePanels.Add( panels[ i , j ] );
					}
				}
			}
			if ( shufflePanels.Count >= 3 ) {
				isRunningDeletePanel = false;

				ShufflePanels( shufflePanels );
				bool result = MakeThreeCombo( shufflePanels );
				// 三個作れたとき
				if ( result ) {
					isCheckmate = false;
					StartCoroutine( CheckMateCoroutine() );
					yield return StartCoroutine( ShowPanel() );
				}
			}
			break;
		}
	}

	/// <summary>
	/// Rebuilds the whole grid: stage-defined panels are placed first, with entries whose panel_y
	/// lies beyond the grid skipped, and every remaining cell gets a random panel.
	/// </summary>
	private void ResetPanels() {
		appearPanels = null;

		foreach ( var panel in panels ) {
			if ( panel != null ) panel.StopAllEffect();
		}
		DeleteAllPanels();
		
		// The new grid is indexed [x, y], matching the _x and _y stored on each panel.
		panels = new DralaVanPanel[ CONST_NUM_X , CONST_NUM_Y ];
		foreach ( var data in Global.stageTypeData.stage_panels ) {
			
			int posX = data.panel_x;
			int posY = data.panel_y;

			if ( posY >= CONST_NUM_Y ) {
				continue;
			}

			var panel = CreatePanel( data.panel_id , true );
			panel._x = posX;
			panel._y = posY;
			panels[ posX , posY ] = panel;

			panel.transform.localPosition = CalcPanelPos( posX , posY );
		}
		for ( int i = 0 ; i < panels.GetLength( 0 ) ; i++ ) {
			for ( int j = 0 ; j < panels.GetLength( 1 ) ; j++ ) {
				if ( panels[ i , j ] == null ) {
					DralaVanPanel panel = CreateRandomPanel( Global.stageTypeData , i , j , 0 );
					panel._x = i;
					panel._y = j;
					panels[ i , j ] = panel;

					panel.transform.localPosition = CalcPanelPos( i , j );
				}
			}
        }
    }

	/// <summary>
	/// 入れ替えパネルの適用
	/// </summary>
	/// <param name="data"></param>
	IEnumerator InsertReplacePanel( List<Data.GetStageType.ReplacePanel> data ) {
		// Entries are consumed in list order up to the first one not yet due, so the list must be
		// sorted by appear_time. insertReplaceIndex persists across turns, so each entry is
		// applied once; with times 3, 3, 5 at turn 3, the first two are applied and the index
		// becomes 2.
		var execList = new List<Data.GetStageType.ReplacePanel>();
		while ( insertReplaceIndex < data.Count ) {
			if ( playGameTime < data[ insertReplaceIndex ].appear_time ) {
				break;
			}
			execList.Add( data[ insertReplaceIndex ] );
			++insertReplaceIndex;
		}
		if ( execList.Count > 0 ) {
			foreach ( var execData in execList ) {
				panels[ execData.panel_x , execData.panel_y ].StopAllEffect();
			}
			{
				float time = 0.25f;
				while ( time > 0 ) {
					yield return null;
					// Paused frames are skipped, so the 0.25 s shrink and grow only advance while
					// play is running.
					if ( isPause ) {
						continue;
					}
					time -= Time.deltaTime;
					float size = Mathf.Max( 0.0f , time / 0.25f );
					foreach ( var execData in execList ) {
						panels[ execData.panel_x , execData.panel_y ].SetSize( size );
					}
				}
			}

			foreach ( var execData in execList ) {
				int id = execData.panel_id;
				// Ids below 10 are passed through CreateRandomPanelId, whose selector hands the
				// original id to GetNextPanelId.
				if ( id < 10 ) {
					id = CreateRandomPanelId( Global.stageTypeData , ( ids ) => {
						return ids.GetNextPanelId( id );
					} );
				}
				SetPanelStatus( panels[ execData.panel_x , execData.panel_y ] , id , true );
			}
			{
				float time = 0.0f;
				while ( time < 0.25f ) {
					yield return null;
					if ( isPause ) {
						continue;
					}
					time += Time.deltaTime;

					float size = Mathf.Min( 1 , time / 0.25f );
					foreach ( var execData in execList ) {
						panels[ execData.panel_x , execData.panel_y ].SetSize( size );
					}
				}
			}
			foreach ( var execData in execList ) {
				panels[ execData.panel_x , execData.panel_y ].CreateAfterCall( this );
			}
		}
	}

	/// <summary>
	/// パネルシャッフル
	/// </summary>
	/// <param name="shuffleList"></param>
	private void ShufflePanels( List<DralaVanPanel> shuffleList ) {
		// Fisher–Yates pattern over board cells: each panel swaps places with one at an index from
		// 0 to i, inclusive, because Random.Range excludes its int maximum. A draw of i swaps the
		// panel with itself and leaves it in place. The list order is unchanged; only grid
		// positions move.
		for ( int i = 1 ; i < shuffleList.Count ; i++ ) {
			int selectPos = UnityEngine.Random.Range( 0 , i + 1 );
			ReplacePanel( shuffleList[ i ] , shuffleList[ selectPos ] );
		}
    }

	/// <summary>
	/// 3つ組む手順を作る
	/// </summary>
	/// <param name="findPanels">対象パネルリスト</param>
	/// <returns>実行成功したら true</returns>
	private bool MakeThreeCombo( List<DralaVanPanel> findPanels ) {
		bool result = false;
		List<DralaVanPanel> buildList = null;
		List<DralaVanPanel> buildTargetList = null;

		// まず三個つながる組み合わせを探す
		foreach ( var panel in findPanels ) {
			List<DralaVanPanel> canComboList = CanComboPanels( panel , findPanels );
			if ( canComboList.Count >= 3 ) {
				buildTargetList = canComboList;
				break;
			}
		}
		
		// つながるラインの作成
		if ( buildTargetList != null ) {
			foreach ( var panel in findPanels ) {
				List<DralaVanPanel> canMakeList = new List<DralaVanPanel>();
				canMakeList.Add( panel );

				FindCanPutPanels( panel , canMakeList );

				if ( canMakeList.Count >= 3 ) {
					buildList = canMakeList;
					result = true;
					break;
				}
			}
		}

		if ( result ) {
			// まず両方に含まれているパネルはそのままに。
			int i = 0;
			// Panels found in both lists are aligned first so they keep their cell. A target
			// sitting in build cell i is swapped into cell j, and both lists drop index j before
			// the scan restarts. For targets [A,B,C] and cells [X,B,Y], B matches at index 1 and
			// stays; then A moves to X's cell and C to Y's.
			while ( i < buildList.Count && i < buildTargetList.Count ) {
				bool continueFlag = true;

				for ( int j = 0 ; j < buildList.Count && j < buildTargetList.Count ; j++ ) {
					if ( buildList[ i ] == buildTargetList[ j ] ) {
						// 場所を両方入れ替えて同じ場所にしておく。
						if ( i != j ) {
							ReplacePanel( buildList[ i ] , buildList[ j ] );

							var swapPanels = buildList[ i ];
							buildList[ i ] = buildList[ j ];
							buildList[ j ] = swapPanels;
						}

						buildList.RemoveAt( j );
						buildTargetList.RemoveAt( j );
						continueFlag = false;
						i = 0;
						break;
					}
				}

				if ( continueFlag ) {
					++i;
				}
            }
			// Pairs are bounded by the shorter list, because the target chain may hold more than
			// three panels.
			for ( i = 0 ; i < buildList.Count && i < buildTargetList.Count ; i++ ) {
				ReplacePanel( buildTargetList[ i ] , buildList[ i ] );
			}
		}
		return result;
	}

	/// <summary>
	/// パネルを入れ替える関数
	/// </summary>
	/// <param name="panel_1"></param>
	/// <param name="panel_2"></param>
	private void ReplacePanel( DralaVanPanel panel_1 , DralaVanPanel panel_2 ) {
		// The first panel's coordinates are saved before being overwritten; grid slot, _x/_y and
		// local position are swapped together, so passing the same panel twice leaves it in place.
		int p1x = panel_1._x;
		int p1y = panel_1._y;

		panel_1._x = panel_2._x;
		panel_1._y = panel_2._y;
		panels[ panel_2._x , panel_2._y ] = panel_1;
		panel_1.transform.localPosition = CalcPanelPos( panel_2._x , panel_2._y );

		panel_2._x = p1x;
		panel_2._y = p1y;
		panels[ p1x , p1y ] = panel_2;
		panel_2.transform.localPosition = CalcPanelPos( p1x , p1y );
	}

	/// <summary>
	/// つながってるパネルを起点のパネルから返す
	/// </summary>
	/// <param name="begin"></param>
	/// <param name="findPanels"></param>
	/// <returns></returns>
	private List<DralaVanPanel> CanComboPanels( DralaVanPanel begin , List<DralaVanPanel> findPanels ) {
		// Builds the chain greedily: any movable panel that can connect to the last panel added is
		// appended, and the scan restarts from 0. The begin panel is always included, even when
		// fixed, so the result is never empty.
		var retList = new List<DralaVanPanel>();
		var copyFindList = new List<DralaVanPanel>( findPanels );

		retList.Add( begin );
		copyFindList.Remove( begin );

		// コンボ繋がってるのを調べる
		int i = 0;
		while ( i < copyFindList.Count ) {
			if ( !copyFindList[ i ].isPositionFix &&
				CanConnectPanel( retList[ retList.Count - 1 ] , copyFindList[ i ] , 3 ) ) {
				retList.Add( copyFindList[ i ] );
				copyFindList.RemoveAt( i );
				i = 0;
			} else {
				++i;
			}
		}
		return retList;
	}
	
	/// <summary>
	/// 起点のパネルから置けるパネルを取る関数
	/// </summary>
	/// <param name="begin"></param>
	/// <param name="replacePanels"></param>
	private void FindCanPutPanels( DralaVanPanel begin , List<DralaVanPanel> replacePanels ) {
		// もう3つ以上取れているならやることはない。
		if ( replacePanels.Count >= 3 ) { return; }

		List<DralaVanPanel> canPutPanels = new List<DralaVanPanel>();
		// Columns are offset by parity: for x = 2, y = 3 the side neighbours are at y 2 and 3, and
		// for x = 3 at y 3 and 4.
		int plus = begin._x % 2 == 0 ? -1 : 0;
		AddCanPutPanels( begin._x , begin._y - 1 , replacePanels , canPutPanels );
		AddCanPutPanels( begin._x , begin._y + 1 , replacePanels , canPutPanels );
		AddCanPutPanels( begin._x - 1 , begin._y + plus + 1 , replacePanels , canPutPanels );
		AddCanPutPanels( begin._x - 1 , begin._y + plus , replacePanels , canPutPanels );
		AddCanPutPanels( begin._x + 1 , begin._y + plus + 1 , replacePanels , canPutPanels );
		AddCanPutPanels( begin._x + 1 , begin._y + plus , replacePanels , canPutPanels );

		// 置くパネルの順序を入れ替えておく。
		canPutPanels = this.ShuffleArray( canPutPanels );
		
		// Depth-first search with backtracking: each candidate is tried in shuffled order and
		// removed again if its branch does not reach three panels, so the cell shape differs
		// between calls.
		foreach ( var panel in canPutPanels ) {
			replacePanels.Add( panel );
			FindCanPutPanels( panel , replacePanels );
			if ( replacePanels.Count >= 3 ) {
				break;
			}
			replacePanels.Remove( panel );
		}
	}

	private void AddCanPutPanels( int x , int y , List<DralaVanPanel> replacePanels , List<DralaVanPanel> canPutPanels ) {
		// A cell qualifies only if it lies inside the grid, holds a movable panel and is not
		// already on the current path.
		if (   x >= 0
			&& x < CONST_NUM_X
			&& y >= 0
			&& y < CONST_NUM_Y
			&& panels[ x , y ] != null
			&& !panels[ x , y ].isPositionFix
			&& replacePanels.All( p=>p != panels[ x , y ] ) ) {
				// 三個用意できていない場合は同じパネルを取ろうとしてしまっている
				canPutPanels.Add( panels[ x , y ] );
		}
	}

	/// <summary>
	/// Starts DeleteSparkPanel for every panel in parallel under one CoroutineBlock, then waits
	/// until the block reports no remaining use. A panel whose lock fails is logged and skipped.
	/// </summary>
	IEnumerator DeleteSparkPanels() {
		Piyo.CoroutineBlock block = new Piyo.CoroutineBlock();

		foreach ( var panel in panels ) {
			if ( panel == null ) {
				continue;
			}
			int sparkLevel = GetSparkLevel( panel );
			Piyo.BlockHandle handle;
			if ( block.TryLockBlock( out handle ) ) {

				StartCoroutine( handle.WrapCoroutine( DeleteSparkPanel( panel , sparkLevel ) ) );

			} else {
				Debug.LogWarning( "strange ." );
			}
		}

		yield return new WaitUntil( () => block.IsUsed == false );
	}
	IEnumerator DeleteFallPanels() {

		// Each pass collects fall-type panels in row 0, deletes and scores them, and refills; this
		// repeats until row 0 has none.
		while ( true ) {

			// Reset per pass so each pass scores only its own deletion.
			ResetWorkScore();
			for ( int x = 0 ; x < CONST_NUM_X ; x++ ) {
				if ( panels[ x , 0 ] == null ) {
					continue;
				}
				if ( panels[ x , 0 ].specialType == Global.SpecialPanel.Fall ) {
					panels[ x , 0 ].selectNo = 0;
					usePanels.Add( panels[ x , 0 ] );
				}
			}
			if ( usePanels.Count <= 0 ) {
				break;
			}

			AddUsePanelsWater();

			BeginDeletePanelColor();

			// Positions are captured before deletion so score text can appear where the panels
			// were.
			var scorePosList = usePanels.Select(p => p.transform.localPosition).ToArray();
			yield return StartCoroutine( DeleteUsePanels( true , false , false ) );

			{
				var point = GetAddPoint( 0 );
				foreach ( var pos in scorePosList ) {
					StartCoroutine( ShowGetScoreText( point , pos , 0 ) );
				}
				// Each deleted panel scores GetAddPoint(0), plus the pass's work score: 100 points
				// and two panels add 200 plus the work score.
				AddScore( point*scorePosList.Length + GetWorkScore() , scorePosList.Length , false );
			}

			aLogAllDeleteBonus.Add( 0 );

			yield return StartCoroutine( MakeEmptyPanels() );
		}

		// Press mode and the end color run even when the first pass finds nothing to delete.
		foreach ( var panel in panels ) {
			if ( panel != null ) {
				panel.SetPressMode();
			}
		}
		EndDeletePanelColor();

    }

	/// <summary>
	/// NextPanelsを実行していいか検査する
	/// </summary>
	/// <returns></returns>
	private bool CheckCallNextPanels() {
		//チュートリアルがNextPanelsを呼ばせないようにしているなら
		TutorialStep step = GetCurrentTutorialStep();
		// A tutorial step can veto deletion before any count check.
		if ( step != null ) {
			if ( !step.CanDeletePanel( usePanels.Count ) ) {
				return false;
			}
		}

		// パネルを３こ以上選んでいる場合
		if ( usePanels.Count >= CONST_MIN_LIMIT_DEL_BLOCK ) {
			return true;
		}

		// 合計値を目指すタイプのステージで右下UIをタッチした場合
		if ( usePanels.Count == 1 && 
			CheckTouchUseSpecialPanel( usePanels[ 0 ] ) ) {
			return true;
		}

		return false;
	}

	private void InitSparkAnimalCounts() {
		for ( int i = 0; i < sparkAnimalCounts.Length; i++ ) {
			sparkAnimalCounts[ i ] = 0;
		}
	}

	/// <summary>
	/// タッチ中のパネルを初期化してから移動開始
	/// </summary>
	private void CancelPressPanels() {
		// Undoes a selection without deleting: panels regain white color, press mode and no
		// selection, and any panel with a spark level returns to the Spark type with its color and
		// animal kept.
		if ( feverCountDogs.gameObject.activeInHierarchy ) {
			feverCountDogs.SetInteger( animatorLineLengthID , 0 );
		}
		if ( feverExecDogs.gameObject.activeInHierarchy ) {
			feverExecDogs.SetInteger( animatorLineLengthID , 0 );
		}

		InitSparkAnimalCounts();

		foreach ( var usePanel in usePanels ) {
			usePanel.SetColor( new Color( 1f , 1f , 1f , 1f ) );
			usePanel.selectNo = -1;
			usePanel.isFever = false;
			usePanel.PlayScaleAnime( 1 , 1 );
			usePanel.SetPressMode();

			if ( GetSparkLevel( usePanel ) > 0 ) {
				usePanel.SetPanelStatus( Global.SpecialPanel.Spark , usePanel.color , usePanel.animal , Global.ColorId.None );
			}
		}

		SetSelectNumActive( false );

		ClearUseLine();
		lastPanel = null;
		firstPanel = null;
		pressPanel = null;
		m_Combo = 0;
		usePanels.Clear();
		scoreMultiColorCross = 1f;
		ResetWorkScore();

		PanelTouchLock( false );
		UpdatePanelBackLights();
		SetEnablePanelBackLights( true );

		// MoveDown runs without being awaited, and the next turn starts at once.
		StartCoroutine( "MoveDown" );

		TurnStart();
    }

	private void SetLoadingDisplayCorresponding( bool isActive ) {
		// Shows or hides the top and bottom bars, food icons and countdown backdrop together;
		// Start hides them.
		top.gameObject.SetActive( isActive );
		bottom.gameObject.SetActive( isActive );
		foreach ( var food in foods ) {
			food.gameObject.SetActive( isActive );
		}
		countDownBack.SetActive( isActive );
	}

	void Awake() {
		// The static instance is set in Awake, so it is ready before any Start runs.
		_instance = this;
	}

	// Use this for initialization
	void Start() {
		SetLoadingDisplayCorresponding( false );

		isFirstTutorial = Global.IsFirstTutorial();

		// Setup continues over several frames in InitCoroutine.
		StartCoroutine( InitCoroutine() );
	}

	private void SuccessGetLife( object obj )
	{
		// regain_time is in seconds, since TimeSpan(0, 0, s) takes hours, minutes and seconds: 300
		// sets regain to five minutes from now. Missing keys default to 0.
		Data_base data_base = new Data_base( obj );

		Status.instance.SetLife( Data.GetInt( data_base , "stored_life" , 0 ) );
		Status.instance.lifeRegainTime = DateTime.Now + new TimeSpan( 0 , 0 , Data.GetInt( data_base , "regain_time" , 0 ) );
		Status.instance.ApplyParameter();
    }

	private SoundManager.ISoundHandle AddSoundList( SoundManager.ISoundHandle sound ) {
		// Returns the handle it registers so registration and assignment fit in one expression.
		soundList.Add( sound );
		return sound;
	}
}
