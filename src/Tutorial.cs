/*
 * Base for a tutorial built from start conditions, skip conditions and an ordered list of actions,
 * which subclasses add during Initialise. The start and skip checks pass only in the Idle state.
 * StartTutorial runs the actions one at a time, and each action starts when the previous one
 * raises OnComplete. After the last action, the state becomes Completed (or FinishedForNow without
 * AutoSave), the finish time is stamped and OnComplete fires. The profile key is 'NUF.' plus the
 * tutorial ID.
 */
using MelriLor.Core;
using System;
using System.Collections.Generic;

public abstract class Tutorial
{
	private TutorialStates m_currentState;

	private List<TutorialCondition> m_skipConditions = new List<TutorialCondition>();

	private List<TutorialCondition> m_conditions = new List<TutorialCondition>();

	private List<TutorialAction> m_actions = new List<TutorialAction>();

	private string m_profileKey = string.Empty;

	private int m_actionIndex = -1;

	private TutorialAction m_currentAction;

	public event Action OnComplete;

	public abstract string TutorialId
	{
		get;
	}

	public string ProfileKey
	{
		get { return m_profileKey; }
	}

	public TutorialStates CurrentState
	{
		get { return m_currentState; }
	}

	public abstract bool AutoSave
	{
		get;
	}

	private bool m_isBackButtonAllowed;

	public bool IsBackButtonAllowed
	{
		get { return m_isBackButtonAllowed; }
	}

	private double m_finishedTimestamp;

	public double FinishedTimestamp
	{
		get { return m_finishedTimestamp; }
	}

	public void Initialise()
	{
		AddSkipConditions();
		AddConditions();
		AddActions();

		m_profileKey = "NUF." + TutorialId;
	}

	protected abstract void AddSkipConditions();

	protected void AddSkipCondition (TutorialCondition condition)
	{
		m_skipConditions.Add (condition);
	}

	protected abstract void AddConditions();

	protected void AddCondition (TutorialCondition condition)
	{
		m_conditions.Add (condition);
	}

	protected abstract void AddActions();

	protected void AddAction (TutorialAction action)
	{
		m_actions.Add (action);
	}

	public bool CheckStartConditions()
	{
		if (m_currentState == TutorialStates.Idle)
		{
			if (AllConditionsMet(m_conditions))
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckSkipConditions()
	{
		if (m_currentState == TutorialStates.Idle)
		{
			// An empty skip list never skips, while an empty start-condition list always lets
			// CheckStartConditions pass.
			if (m_skipConditions.Count > 0 && AllConditionsMet(m_skipConditions))
			{
				return true;
			}
		}
		return false;
	}

	public void MarkComplete()
	{
		// The finish time is kept from the first completion; marking an already completed or
		// finished-for-now tutorial only sets the state.
		if (m_currentState != TutorialStates.Completed && m_currentState != TutorialStates.FinishedForNow)
		{
			m_finishedTimestamp = DKCTime.UtcNowTimestamp;
		}
		m_currentState = TutorialStates.Completed;
	}

	public void MarkCompleteAndTidyUp()
	{
		MarkComplete();
		if (m_currentAction != null)
		{
			m_currentAction.TidyUp();
		}
	}

	public void TidyUp()
	{
		if (m_currentAction != null)
		{
			// Unsubscribing first means a later completion from this action can no longer advance
			// the sequence.
			m_currentAction.OnComplete -= OnStepCompleted;
			m_currentAction.TidyUp();
		}
	}

	public void Reset()
	{
		m_currentState = TutorialStates.Idle;
	}

	public void StartTutorial()
	{
		m_currentState = TutorialStates.Running;
		m_actionIndex = -1;
		StartNextAction();
	}

	private void StartNextAction()
	{
		// m_actionIndex starts at -1, so the first increment selects action 0; with no actions the
		// tutorial completes at once.
		m_actionIndex++;
		if (m_actionIndex < m_actions.Count)
		{
			m_currentAction = m_actions[m_actionIndex];
			m_currentAction.OnComplete += OnStepCompleted;
			m_currentAction.Perform();
		}
		else
		{
			m_currentAction = null;
			CompleteTutorial();
		}
	}

	private void OnStepCompleted()
	{
		// Unhooks from the finished action before the next one starts, so only the current action
		// holds this handler.
		m_currentAction.OnComplete -= OnStepCompleted;
		StartNextAction();
	}

	private void CompleteTutorial()
	{
		if (m_currentState != TutorialStates.Completed)
		{
			if (AutoSave)
			{
				m_currentState = TutorialStates.Completed;
			}
			else
			{
				m_currentState = TutorialStates.FinishedForNow;
			}
			m_finishedTimestamp = DKCTime.UtcNowTimestamp;
		}

		// Listeners are optional; without any, a warning is logged instead.
		if (OnComplete != null) 
		{
			OnComplete.Invoke ();
		} 
		else 
		{
			DKCLog.Warning("Tutorial Ended while nothing was listening: " + this.TutorialId);
		}
	}

	private bool AllConditionsMet (List<TutorialCondition> conditions)
	{
		for (int i = 0; i < conditions.Count; ++i)
		{
			if (!conditions[i].IsConditionMet())
			{
				return false;
			}
		}
		return true;
	}

	public override string ToString ()
	{
		return TutorialId;
	}

	public List<TutorialAction> DEBUG_Actions()
	{
		return m_actions;
	}
}
