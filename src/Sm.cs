/*
 * A small state machine driven by delegates. Sm is a static front that fetches an SmKeeper from an
 * IUseSm owner and forwards each call. The keeper runs one current SmExe on each UpdateSm, or
 * waits on a coroutine or UniTask and then switches to a queued next SmExe. A new state becomes
 * current only on the next update, where its step count starts at 0 and its time at one delta. The
 * owner must call Update every frame for states, steps and time to advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Sm {
	static private SmKeeper Get(IUseSm user) {
		return user.GetSmKeeper();
	}
	static public void Update(IUseSm user) {
		var sm = Get( user );
		sm.UpdateSm( TimeManager.gi().GetDeltaTime() );
	}
	static public void Update(IUseSm user, float delta_time) {
		var sm = Get( user );
		sm.UpdateSm( delta_time );
	}

	static public void Set(IUseSm user, SmExe exe) {
		var sm = Get( user );
		sm.SetExe( exe );
	}
	static public void SetCr(IUseSm user, Coroutine coroutine) {
		var sm = Get( user );
		sm.SetCr( coroutine );
	}
	static public void SetCr(IUseSm user, Coroutine coroutine, SmExe exe_on_done) {
		var sm = Get( user );
		sm.SetCr( coroutine, exe_on_done );
	}
	static public void SetTask(IUseSm user, UniTask task, SmExe exe_on_done) {
		var sm = Get( user );
		sm.SetTask( task, exe_on_done );
	}
	static public void SetTask(IUseSm user, UniTask task) {
		var sm = Get( user );
		sm.SetTask( task );
	}


	static public bool IsTask(IUseSm user) {
		var sm = Get( user );
		return sm.IsTask();
	}
	static public bool IsTask(IUseSm user, UniTask task) {
		var sm = Get( user );
		return sm.IsTask( task );
	}

	static public bool IsState(IUseSm user, SmExe exe) {
		var sm = Get( user );
		return sm.IsExe( exe );
	}
	static public bool IsStateAny(IUseSm user, SmExe exe1) {
		var sm = Get( user );
		if (sm.IsExe( exe1 )) return true;
		return false;
	}
	static public bool IsStateAny(IUseSm user, SmExe exe1, SmExe exe2) {
		var sm = Get( user );
		if (sm.IsExe( exe1 )) return true;
		if (sm.IsExe( exe2 )) return true;
		return false;
	}
	static public bool IsStateAny(IUseSm user, SmExe exe1, SmExe exe2, SmExe exe3) {
		var sm = Get( user );
		if (sm.IsExe( exe1 )) return true;
		if (sm.IsExe( exe2 )) return true;
		if (sm.IsExe( exe3 )) return true;
		return false;
	}
	static public bool IsStateAny(IUseSm user, params SmExe[] exes) {
		var sm = Get( user );
		foreach (var it in exes) {
			if (sm.IsExe( it )) {
				return true;
			}
		}
		return false;
	}



	static public bool IsFirstStep(IUseSm user) {
		return Get( user ).GetStep() == 0;
	}
	static public bool IsGrEqTime(IUseSm user, float time) {
		return Get( user ).GetTime() >= time;
	}
	static public bool IsLsTime(IUseSm user, float time) {
		return Get( user ).GetTime() < time;
	}
	/// <summary>
	/// True only on the update whose interval [previous time, time) contains the given time. With
	/// previous 0.9 and current 1.1, time 1.0 matches.
	/// </summary>
	static public bool IsTime(IUseSm user, float time) {
		var sm = Get( user );
		return time >= sm.GetPrevTime() && time < sm.GetTime();
	}
	static public float GetTime(IUseSm user) {
		return Get( user ).GetTime();
	}
	/// <summary>
	/// Not clamped, so the result passes 1 once time_max is exceeded.
	/// </summary>
	static public float CalcRate(IUseSm user, float time_max) {
		return Get( user ).GetTime() / time_max;
	}
	/// <summary>
	/// Finds the first lap boundary at or after the previous time, then checks whether this update
	/// crossed it. With lap 0.5, previous 0.9 and current 1.1, ceil(1.8) gives 1.0, which is
	/// crossed. At previous time 0 the boundary is 0, so the first update also matches.
	/// </summary>
	static public bool IsIntervalTime(IUseSm user, float lap_time, float shift_time = 0f) {
		var current_lap_top = ( Mathf.Ceil( (Get( user ).GetPrevTime() - shift_time) / lap_time ) * lap_time ) + shift_time;
		return IsTime(user, current_lap_top);
	}
	/// <summary>
	/// Time elapsed since the last lap boundary. With now 1.3 and lap 0.5, floor(2.6)·0.5 = 1.0, so
	/// this returns 0.3.
	/// </summary>
	static public float GetIntervalTime(IUseSm user, float lap_time, float shift_time = 0f) {
		var now = Get( user ).GetTime();
		var current_lap_top = ( Mathf.Floor( (now-shift_time ) / lap_time ) * lap_time ) + shift_time;
		return now - current_lap_top;
	}

	static public SmExe GetCurrent(IUseSm user) {
		return Get( user ).GetExe();
	}
	static public UniTask GetTask(IUseSm user) {
		return Get( user ).GetTask();
	}
	/// <summary>
	/// Checks the keeper directly, because every other call would fail on a null keeper.
	/// </summary>
	static public bool IsDead(IUseSm user) {
		return user.GetSmKeeper() == null;
	}

	static public string GetSummary(IUseSm user) {
		return user.GetSmKeeper().GetSummary();
	}
}


public class SmKeeper {
	SmExe             mExe;
	/// <summary>
	/// Starts at -1 after each switch, so the first UpdateSm makes it 0, which is what IsFirstStep
	/// tests.
	/// </summary>
	int               mStep;
	float             mTime;
	float             mPrevTime;
	Coroutine         mCoroutine;
	UniTask            mTask;
	/// <summary>
	/// Queued state, promoted to mExe by UpdateSm once no coroutine or unfinished task remains.
	/// </summary>
	SmExe             mNextExe;
	SmKeeperObj       mObj;

	public SmKeeper(SmKeeperObj host) {
		mObj = host;
	}
	/// <summary>
	/// A keeper without a host cannot use the coroutine setters, which start their wait coroutine
	/// on the host.
	/// </summary>
	public SmKeeper() {
		mObj = null;
	}

	/// <summary>
	/// Replacing mTask with a completed task lets the next UpdateSm promote exe at once. The old
	/// task is not awaited here.
	/// </summary>
	public void SetExe(SmExe exe) {
		mExe = null;
		mNextExe = exe;
		mCoroutine = null;
		mTask.Forget();
		mTask = UniTask.CompletedTask;
		mStep = -1;
		mTime = 0f;
		mPrevTime = 0f;
	}

	/// <summary>
	/// An already finished task is ignored and leaves the current state untouched. Otherwise the
	/// keeper waits with no queued state, and time keeps running.
	/// </summary>
	public void SetTask(UniTask task) {
		if (task.IsCompleted) {
			return;
		}
		mExe = null;
		mNextExe = null;
		mTask = task;
		mCoroutine = null;
		mStep = -1;
	}
	public void SetCr(Coroutine coroutine) {
		mExe = null;
		mNextExe = null;
		mCoroutine = coroutine;
		mStep = -1;
		mObj.StartCoroutine( WaitCr() );
	}
	/// <summary>
	/// A finished task skips straight to next_on_done through SetExe.
	/// </summary>
	public void SetTask(UniTask task, SmExe next_on_done) {
		if (task.IsCompleted) {
			SetExe( next_on_done );
			return;
		}
		mExe = null;
		mNextExe = next_on_done;
		mTask = task;
		mCoroutine = null;
		mStep = -1;
		// When the task ends, the waiter resets step and time. It leaves mNextExe in place for the
		// next update to pick up.
		WaitTaskAndNextExe().Forget();
	}
	public void SetCr(Coroutine coroutine, SmExe next_on_done) {
		// A null coroutine counts as already done.
		if (coroutine == null) {
			SetExe( next_on_done );
			return;
		}
		mExe = null;
		mNextExe = next_on_done;
		mCoroutine = coroutine;
		mStep = -1;
		mObj.StartCoroutine( WaitCrAndNextExe() );
	}

	public string GetSummary() {
		// With the "#.##" format, a time of 0 prints as empty brackets.
		return string.Format( "[{0:#.##}]\n{1}\n{2}\n{3}\n{4}", 
			mTime,
			mExe != null ? mExe.Method.ToString() : "null",
			mNextExe != null ? mNextExe.Method.ToString() : "null",
			mCoroutine != null ? mCoroutine.ToString() : "null",
			!mTask.IsCompleted ? mTask.ToString() : "null"
			);
	}

	public void UpdateSm(float delta_time) {
		// Promotion happens before the step and time advance, so a new state's first run sees step
		// 0 and time equal to this delta.
		if (mNextExe != null && mCoroutine == null && mTask.IsCompleted) {
			mExe = mNextExe;
			mNextExe = null;
		}
		mStep++;
		mPrevTime = mTime;
		mTime += delta_time;
		if (mExe != null) {
			mExe();
		}
	}

	IEnumerator WaitCr() {
		yield return mCoroutine;
		mCoroutine = null;
	}


	async UniTaskVoid WaitTaskAndNextExe() {
		var task = mTask;
		await task;
		// If another setter replaced the task while this one was awaited, this stale waiter
		// changes nothing.
		if (!mTask.Equals( task )) return;
		mCoroutine = null;
		mTask.Forget();
		mExe = null;
		mStep = -1;
		mTime = 0f;
		mPrevTime = 0f;
	}
	IEnumerator WaitCrAndNextExe() {
		var coroutine = mCoroutine;
		yield return coroutine;
		// Same stale-wait guard as for tasks, comparing the coroutine reference.
		if (mCoroutine != coroutine) yield break;
		mCoroutine = null;
		mTask.Forget();
		mExe = null;
		mStep = -1;
		mTime = 0f;
		mPrevTime = 0f;
	}

	public void Dump() {
		Debug.LogFormat( "Exe:{0} Step:{1}", mExe?.ToString(), mStep );
	}

	/// <summary>
	/// Reports the queued state ahead of the running one. While a task or coroutine is pending, it
	/// logs an error and returns null.
	/// </summary>
	public SmExe GetExe() {
		if (!mTask.IsCompleted) {
			Debug.LogErrorFormat( "current is task. {0}", mTask.ToString() );
			return null;
		}
		else if (mCoroutine != null) {
			Debug.LogErrorFormat( "current is coroutine. {0}", mCoroutine.ToString() );
			return null;
		}

		if (mNextExe != null) {
			return mNextExe;
		}
		return mExe;
	}

	public UniTask GetTask() {
		if (mCoroutine != null) {
			Debug.LogErrorFormat( "current is coroutine. {0}", mCoroutine.ToString() );
		}
		if (mExe != null) {
			Debug.LogErrorFormat( "current is exe. {0}", mExe.ToString() );
		}
		if (mNextExe != null) {
			Debug.LogErrorFormat( "next is exe. {0}", mNextExe.ToString() );
		}

		return mTask;
	}

	/// <summary>
	/// False while a coroutine runs. During a task with a queued state it still matches that queued
	/// state.
	/// </summary>
	public bool IsExe(SmExe exe) {
		if (mCoroutine != null) {
			return false;
		}

		if (mNextExe != null) {
			return mNextExe == exe;
		}

		return mExe == exe;
	}
	public int GetStep() {
		return mStep;
	}
	public float GetTime() {
		return mTime;
	}
	public float GetPrevTime() {
		return mPrevTime;
	}
	public SmKeeper GetSmKeeper() {
		return this;
	}
	public bool IsTask() {
		return mTask.IsCompleted == false;
	}
	public bool IsTask(UniTask task) {
		return mTask.IsCompleted == false && mTask.Equals( task );
	}
}


public class SmKeeperObj : MonoBehaviour {
	SmKeeper mSm;

	/// <summary>
	/// Created on first access, with this component as host, so coroutine waits run on this object.
	/// </summary>
	public SmKeeper Get {
		get {
			if (mSm == null) {
				mSm = new SmKeeper( this );
			}
			return mSm;
		}
	}
}
