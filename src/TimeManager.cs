using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UniRx.Async;
using System.Threading;
#if UNITY_EDITOR
using UnityEditor;
#endif


public static class SoldanexTilemap {
	static public Recti CalcBounds(UnityEngine.Tilemaps.Tilemap tilemap) {
		CalcBounds(out var min, out var max, tilemap);
		return new Recti(min, max);
	}
	static public void CalcBounds(out Veci2 min, out Veci2 max, UnityEngine.Tilemaps.Tilemap tilemap) {
		var bounds = tilemap.cellBounds;
		var origin = bounds.min;
		var size = bounds.size;
		var  calc_min = Veci2.MaxValue;
		var  calc_max = Veci2.MinValue;
		var found = false;

		for (int x = 0; x < size.x;++x) {
			for (int y = 0; y < size.y;++y) {
				var index = new Vector3Int(x + origin.x, y + origin.y, 0);
				if (tilemap.GetTile(index) == null) {
					continue;
				}
				calc_min = Veci2.Min(calc_min, Veci2.MakeWithXy(index));
				calc_max = Veci2.Max(calc_max, Veci2.MakeWithXy(index));
				found = true;
			}
		}
		if (found) {
			min = calc_min;
			max = calc_max + Veci2.one;
		}
		else {
			min = Veci2.zero;
			max = Veci2.zero;
		}
	}
	static public void ApplyTilesShiftLb(UnityEngine.Tilemaps.Tilemap tilemap, List<Veci2> poses, Recti recti, UnityEngine.Tilemaps.TileBase tile) {
		tilemap.ClearAllTiles();
		foreach (var p in poses) {
			tilemap.SetTile( (p - recti.Min).vector3IntXy, tile );
		}
	}
	static public void ApplyTilesShiftLb(UnityEngine.Tilemaps.Tilemap tilemap, List<Veci2> poses, Recti recti, List<UnityEngine.Tilemaps.TileBase> tiles) {
		tilemap.ClearAllTiles();

		for (int i = 0; i < poses.Count; ++i) {
			tilemap.SetTile( (poses[i] - recti.Min).vector3IntXy, tiles[i] );
		}
	}

}


public static class SoldanexTime {
	static public void SecToMinSec(out int min, out int sec, int in_second) {
		min = in_second / 60;
		sec = in_second - min * 60;
	}
	static public void SecToHourMinSec(out int hour, out int min, out int sec, int in_second) {
		hour = in_second / (60 * 60);
		min = ( in_second - hour * 60 * 60 ) / 60;
		sec = in_second - hour * 60 * 60 - min * 60;
	}

	static public async UniTask Wait(float seconds, CancellationToken token) {
		await TimeManager.gi().WaitForSeconds( seconds,  token );
	}
	static public async UniTask Wait(float seconds) {
		await TimeManager.gi().WaitForSeconds( seconds );
	}
	static public float Dt => TimeManager.gi().GetDeltaTime();
	static public float Time => TimeManager.gi().GetTime();

	static public bool IsIntervalByDt(float time_now, float lap_time) {
		return IsInterval( time_now, time_now + Dt, lap_time );
	}
	static public bool IsInterval(float time_now, float time_next, float lap_time) {
		var current_lap_top = Mathf.Floor( ( time_now ) / lap_time ) * lap_time;
		return IsJustTime( time_now, time_next, current_lap_top + lap_time );
	}
	static public bool IsJustTime(float time_now, float time_next, float time) {
		return time >= time_now && time < time_next;
	}

	static public IEnumerator WaitForSecondsByPauseLevel(float time, ePauseState pauseLevel) {
		while (time > 0.0f) {
			yield return new WaitForEndOfFrame();
			if (TimeManager.gi().GetPauseState() <= pauseLevel) {
				time -= SoldanexTime.Dt;
			}
		}
	}
}

public class TimeManager : MonoBehaviour {
	static TimeManager instance;

	public static TimeManager gi() {
		return instance;
	}

	float mTimeSpeed;
	float mTime;
	float mGamePlaySpeed = 1.0f;
	float mFixedTime;

	ePauseState mPauseState;
	ePauseState mPauseStatePreFrame;
	ePauseState mPauseStatePrePreFrame;

	public void Awake() {
		instance = this;
		mTimeSpeed = 1f;
		mTime = Time.time;
		mFixedTime = Time.fixedTime;
	}

	public void ExecUpdate() {
		mPauseStatePrePreFrame = mPauseStatePreFrame;
		mPauseStatePreFrame = mPauseState;
		var timeSpeed = mGamePlaySpeed;
		if ((MyInput.gi()).GetDebugKey( Key.LeftCtrl )) {
			if ((MyInput.gi()).GetDebugKey( Key.LeftShift )) {
				if ((MyInput.gi()).GetDebugKey( Key.RightShift )) {
					timeSpeed *= 1000f;
				}
				else {
					timeSpeed *= 25f;
				}
			}
			else {
				timeSpeed *= 5f;
			}
		}

		if (timeSpeed > 100f) {
			mTimeSpeed = timeSpeed / 100f;
			Time.timeScale = 100f;
		}
		else {
			mTimeSpeed = 1f;
			Time.timeScale = timeSpeed;
		}

		mTime += GetDeltaTime();
	}

	public bool SetPauseState(ePauseState pauseState) {
		if (mPauseState != pauseState) {
			var particles = (ParticleSystem[])FindObjectsOfType( typeof( ParticleSystem ) );
			foreach (var particle in particles) {
				if (pauseState == ePauseState.eAllStop) {
					particle.Pause();
				}
				else {
					particle.Play();
				}
			}

			var audioSources = (AudioSource[])FindObjectsOfType( typeof( AudioSource ) );
			foreach (var audioSource in audioSources) {
				if (audioSource.loop) {
					if (audioSource.gameObject.name != "model") {
						if (pauseState == ePauseState.eAllActive) {
							audioSource.UnPause();
						}
						else {
							audioSource.Pause();
						}
					}
				}
			}
			mPauseState = pauseState;
			return true;
		}
		return false;
	}
	public ePauseState GetPauseState() {
		return mPauseState;
	}
	public bool IsChangePauseState() {
		return (mPauseState != mPauseStatePreFrame) ||
			  !(mPauseStatePreFrame == mPauseStatePrePreFrame);
	}

	public float GetTimeSpeed() {
		return Time.timeScale * mTimeSpeed;
	}
	public bool IsTimeSpeedOne() {
		return GetTimeSpeed() == 1f;
	}
	public float GetDeltaTime() {
		return Time.unscaledDeltaTime * GetTimeSpeed();
	}
	public float GetGamePlaySpeed() {
		return mGamePlaySpeed;
	}
	public void SetGamePlaySpeed(float game_play_speed) {
		mGamePlaySpeed = game_play_speed;
	}
	public async UniTask WaitForSeconds(float waitSec, CancellationToken token) {
		while (waitSec > 0.0f) {
			waitSec -= GetDeltaTime();
			if (waitSec <= 0.0f) {
				break;
			}
			await UniTask.Yield( PlayerLoopTiming.Update, token );
		}
	}
	public async UniTask WaitForSeconds(float waitSec) {
		while (waitSec > 0.0f) {
			waitSec -= GetDeltaTime();
			if (waitSec <= 0.0f) {
				break;
			}
			await UniTask.Yield( PlayerLoopTiming.Update );
		}
	}
	public float GetTime() {
		return mTime;
	}
	float GetPrevTime() {
		return GetTime() - GetDeltaTime();
	}
	public float GetFixedTime() {
		return mFixedTime;
	}
	public void UpdateFixedTime(float fixed_time) {
		mFixedTime += fixed_time;
	}
	public void SyncFixedTime() {
		mFixedTime = Time.fixedTime;
	}
	public bool IsTime(float time) {
		var prev = GetTime() - GetDeltaTime();
		return time >= prev && time < GetTime();
	}
	public bool IsIntervalTime(float lap_time, float shift_time = 0f) {
		var current_lap_top = ( Mathf.Floor( ( GetPrevTime() - shift_time ) / lap_time ) * lap_time ) + shift_time;
		return IsTime( current_lap_top + lap_time );
	}
}
