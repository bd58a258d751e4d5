/*
 * Shows one tutorial step at a time from a TipData: the message box, the block layer, a tip hand
 * that plays through tween legs, and arrows that follow target objects every frame. Each
 * RefreshData call bumps m_iStep, and each coroutine keeps the step it was started for, so a hand
 * loop or timed callback from an earlier step stops or does nothing once a newer step arrives.
 * Unless the step's m_strNext is one of CONTROLLER_NEXT or its hand waits for a tap, TipNextState
 * is called on the callback after m_fTimeDelayNextState real seconds. TipCallback must be set
 * before RefreshData, or no timed step is scheduled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 教學提示框 (prefab "TipMsgBox", tag "TipMsgBox")：顯示一個教學步驟的訊息、提示手與箭頭
/// </summary>
public class TipMsgBoxScript : MonoBehaviour
{
	public UIPanel[]		Panels;
	public GameObject		MsgBox;
	public UILabel			MsgLabel;
	public GameObject		TipHand;
	public TweenPosition	TipHandTween;
	public GameObject		YArrow;
	public Vector3			YArrowOffset = new Vector3(0f, 80f, 0f);
	public GameObject		BlockLayer;
	public float			TipHandPauseTime = 0.3f;

	private ITipCallback	m_TipCallback;
	private TipData			m_TipData;
	/// <summary>
	/// Step counter that coroutines compare with the step they captured, to tell that they are
	/// stale.
	/// </summary>
	private int				m_iStep;
	/// <summary>
	/// True only while this box itself set timeScale to 0, so it never resumes a pause that other
	/// code set.
	/// </summary>
	private bool			m_bPauseByTip;
	/// <summary>
	/// Arrow objects reused across steps: the first is YArrow itself and the others are its clones;
	/// a step that needs fewer hides the rest instead of destroying them.
	/// </summary>
	private List<GameObject>	m_ArrowObjs;

	//由GameController自己處理下一步的步驟
	private static readonly string[] CONTROLLER_NEXT = { "Move", "TimeStop", "TriggerEnter", "GamePass", "GameOver" };
	//提示手等玩家點選，由呼叫者處理下一步 (PassConditionPopUp點選道具)
	public const int TIPHAND_WAIT_TAP = 2;

	void Awake()
	{
		m_ArrowObjs = new List<GameObject>();
		m_iStep = 0;
		m_bPauseByTip = false;
	}

	public ITipCallback TipCallback
	{
		set { m_TipCallback = value; }
	}

	/// <summary>
	/// 改變提示框的深度
	/// </summary>
	/// <param name="depth">第一個Panel的深度，其餘Panel依序加一</param>
	/// <param name="sortingOrder">排序</param>
	public void ChagneDepth(int depth, int sortingOrder)
	{
		if (Panels != null)
		{
			for (int i = 0; i < Panels.Length; i++)
			{
				if (Panels[i] != null)
				{
					// For example, depth 10 with three panels gives depths 10, 11 and 12, all at
					// the same sortingOrder.
					Panels[i].depth = depth + i;
					Panels[i].sortingOrder = sortingOrder;
				}
			}
		}
	}

	/// <summary>
	/// 顯示一個教學步驟
	/// </summary>
	public void RefreshData(TipData data)
	{
		if (data == null)
		{
			return;
		}
		m_TipData = data;
		// Incremented before the destroy check, so the previous step's coroutines also see a newer
		// step.
		m_iStep++;
		TipData.TipStateCanOperate = data.m_bCanOperate;

		if (data.m_bDestroy)
		{
			// OnDestroy then gives back timeScale if this box paused it, and sets
			// TipStateCanOperate to true.
			Destroy(gameObject);
			return;
		}

		//訊息
		if (MsgLabel != null)
		{
			MsgLabel.text = data.m_strMsgDesp;
		}
		if (MsgBox != null)
		{
			MsgBox.SetActive(!string.IsNullOrEmpty(data.m_strMsgDesp));
			Vector3 pos = MsgBox.transform.localPosition;
			MsgBox.transform.localPosition = new Vector3(pos.x, data.m_iMsgBoxY, pos.z);
		}

		//遮罩
		if (BlockLayer != null)
		{
			BlockLayer.SetActive(!data.m_bBlockDisable);
		}

		//暫停
		if (data.m_bPause)
		{
			Time.timeScale = 0f;
			m_bPauseByTip = true;
		}
		else if (m_bPauseByTip)
		{
			// A step without pause resumes only a pause that this box made.
			Time.timeScale = 1f;
			m_bPauseByTip = false;
		}

		//提示手
		if (TipHand != null)
		{
			if (TipHandTween != null)
			{
				// The previous step's tween is stopped first, so it cannot keep moving the hand
				// after the hand is placed.
				TipHandTween.enabled = false;
			}
			TipHand.SetActive(data.m_bTipHandShow);
			TipHand.transform.localPosition = data.m_TipHandPos;
			if (data.m_bTipHandShow && data.m_Anim1 != null && data.m_Anim2 != null && data.m_Anim1.Count > 0)
			{
				StartCoroutine(PlayTipHand(m_iStep, data));
			}
		}

		//箭頭
		SetUpArrows(data);

		//下一步：其餘的步驟時間到就進行下一步
		if (m_TipCallback != null && System.Array.IndexOf(CONTROLLER_NEXT, data.m_strNext) < 0 &&
		    data.m_iTipHandNextState != TIPHAND_WAIT_TAP)
		{
			StartCoroutine(DelayNextState(m_iStep, data.m_fTimeDelayNextState));
		}
	}

	/// <summary>
	/// 提示手依序在m_Anim1[i]與m_Anim2[i]之間移動，最後停在m_TipHandStopPos (沒有停止點則重播)
	/// </summary>
	IEnumerator PlayTipHand(int step, TipData data)
	{
		// A stop position equal to Vector3.zero counts as none, and the legs then repeat for as
		// long as this step lasts.
		bool hasStop = (data.m_TipHandStopPos != Vector3.zero);
		while (step == m_iStep)
		{
			for (int i = 0; i < data.m_Anim1.Count && i < data.m_Anim2.Count; i++)
			{
				if (TipHandTween != null)
				{
					TipHandTween.from = data.m_Anim1[i];
					TipHandTween.to = data.m_Anim2[i];
					TipHandTween.ResetToBeginning();
					TipHandTween.PlayForward();
					// Each leg lasts the tween's delay plus its duration plus TipHandPauseTime;
					// for example, 0 + 0.5 + 0.3 gives 0.8 real seconds.
					yield return StartCoroutine(WaitRealTime(TipHandTween.delay + TipHandTween.duration + TipHandPauseTime));
				}
				else
				{
					TipHand.transform.localPosition = data.m_Anim2[i];
					yield return StartCoroutine(WaitRealTime(TipHandPauseTime));
				}
				// Checked after every leg, so a new step ends this loop within one leg.
				if (step != m_iStep)
				{
					yield break;
				}
			}
			if (hasStop)
			{
				if (TipHandTween != null)
				{
					TipHandTween.enabled = false;
				}
				TipHand.transform.localPosition = data.m_TipHandStopPos;
				yield break;
			}
		}
	}

	IEnumerator DelayNextState(int step, float delay)
	{
		yield return StartCoroutine(WaitRealTime(delay));
		// The step check drops the callback if RefreshData has shown another step during the
		// delay.
		if (step == m_iStep && m_TipCallback != null)
		{
			m_TipCallback.TipNextState();
		}
	}

	//暫停(timeScale為0)時也要計時
	IEnumerator WaitRealTime(float seconds)
	{
		float passed = 0f;
		while (passed < seconds)
		{
			yield return null;
			// The loop ends on the first frame where the sum reaches seconds; a delay of 0 or less
			// returns without waiting a frame.
			passed += RealTime.deltaTime;
		}
	}

	void SetUpArrows(TipData data)
	{
		int count = (data.m_Arrows != null) ? data.m_Arrows.Count : 0;
		// With YArrow null, no arrows are created or shown.
		while (YArrow != null && m_ArrowObjs.Count < count)
		{
			GameObject parent = (YArrow.transform.parent != null) ? YArrow.transform.parent.gameObject : gameObject;
			m_ArrowObjs.Add(m_ArrowObjs.Count == 0 ? YArrow : NGUITools.AddChild(parent, YArrow));
		}
		for (int i = 0; i < m_ArrowObjs.Count; i++)
		{
			// An arrow shows only if its index has an entry with a target.
			m_ArrowObjs[i].SetActive(i < count && data.m_Arrows[i].m_YArrowFollowTarget != null);
		}
		UpdateArrows();
	}

	void UpdateArrows()
	{
		if (m_TipData == null || m_TipData.m_Arrows == null)
		{
			return;
		}
		for (int i = 0; i < m_ArrowObjs.Count && i < m_TipData.m_Arrows.Count; i++)
		{
			GameObject target = m_TipData.m_Arrows[i].m_YArrowFollowTarget;
			if (target != null)
			{
				m_ArrowObjs[i].transform.position = target.transform.position;
				// The offset is added in local space after the move to the target's world
				// position, so by default the arrow sits 80 units above it in its parent's units.
				m_ArrowObjs[i].transform.localPosition += YArrowOffset;
			}
			else if (m_ArrowObjs[i].activeSelf)
			{
				m_ArrowObjs[i].SetActive(false);
			}
		}
	}

	void Update()
	{
		//箭頭跟隨目標
		UpdateArrows();
	}

	void OnDestroy()
	{
		if (m_bPauseByTip)
		{
			Time.timeScale = 1f;
		}
		// Set to true even when the box never paused the game.
		TipData.TipStateCanOperate = true;
	}
}
