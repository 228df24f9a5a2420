/*
 * Runs a tutorial as a list of step objects that are shown one at a time. Awake hides every step.
 * StepBegin shows the current step, caches its TutorialStep and sets the effect camera from that
 * step's stick animation. StepEnd hides the step and advances the counter. StepClose plays the
 * popup's out animation, and a coroutine then ends this step and begins the next one. When the
 * last step ends, a completion flag is stored in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class Tutorial : MonoBehaviour
{
	public static bool s_EverytimeFlag = true;

	[SerializeField]
	private tStep[] stepList;
	int m_StepCount;

	public TutorialStep currentStep { get; private set; }

	[Serializable]
	class tStep
	{
		public GameObject step;
		public Animation anim;
	}

	/**
	 * 初めに呼ばれるメソッドです. 
	 */
	void Awake()
	{
		m_StepCount = 0;

		foreach (var item in stepList)
		{
			item.step.SetActive(false);
		}
	}

	/**
	 * [Awake]の後に呼ばれるメソッドです.
	 * すべての[Start]メソッドの前に実行されます.
	 */
	void Start()
	{
	}



	public virtual int StepBegin()
	{
		if (0 <= m_StepCount && m_StepCount < stepList.Length)
		{
			stepList[m_StepCount].step.SetActive(true);
			currentStep = stepList[m_StepCount].step.GetComponent<TutorialStep>();

			// エフェクト用のカメラ表示位置を調整
			bool isAdjust = (currentStep != null) && currentStep.isEnableStickAnim;
			DralaVanPaz.instance.SetEffectCamera(isAdjust);

			if (null != stepList[m_StepCount].anim)
			{
				// A step that has an Animation pauses the game through StartPause while it is
				// shown; StepEnd resumes it with StopPause.
				DralaVanPaz.instance.SendMessage("StartPause", false);
			}
		}
		return m_StepCount;
	}

	public virtual int StepEnd()
	{
		// エフェクト用のカメラ表示位置をリセット
		DralaVanPaz.instance.SetEffectCamera(true);

		if (0 <= m_StepCount && m_StepCount < stepList.Length)
		{
			if (null != stepList[m_StepCount].anim)
			{
				DralaVanPaz.instance.SendMessage("StopPause", false);
			}
			currentStep = null;
			stepList[m_StepCount].step.SetActive(false);
			m_StepCount++;
		}

		if (m_StepCount >= stepList.Length)
		{
			// Written on every StepEnd once the list is used up, under a key made of tutorialStep
			// plus the selected stage id.
			PlayerPrefs.SetInt(Global.PlayerPrefsKey.tutorialStep + Global.selectStageId, 1);
		}

		// Returns the index of the step just ended, e.g. 0 after closing the first step.
		return m_StepCount - 1;
	}
	
	void StepClose()
	{
		Animation anim = stepList[m_StepCount].anim;
		
		if (null != anim)
		{
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);
			anim.Play("Popup_Out");
			StartCoroutine( WindowCloseCoroutine( anim ) );
		}
	}
	
	protected IEnumerator WindowCloseCoroutine( Animation anim )
	{
		const float	colliderLen = 2048.0f;

		// A temporary 2048-unit square collider sits on this object during the close animation and
		// is removed only after the next step has begun.
		BoxCollider boxcoll = gameObject.AddComponent< BoxCollider >();
		boxcoll.center = new Vector3(0, 568.0f, -100.0f);
		boxcoll.size = new Vector3(colliderLen, colliderLen, 0);

		// 演出の終了を待ちます
		while(anim.isPlaying)
		{
			yield return null;
		}

		// The next step begins 0.1 s after the current one ends.
		StepEnd();
		yield return new WaitForSeconds( 0.1f );
		StepBegin();
		Destroy( boxcoll );
	}
}
