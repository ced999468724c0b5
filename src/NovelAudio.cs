/*
 * Carries out the sound commands of novel scripts. Each method takes a command's attribute
 * dictionary and hands the work to the AudioManager instance returned by gi(). Sound effects read
 * storage and volume; background music is stopped, or started from an enum name.
 */
using System.Collections.Generic;
using UnityEngine;

public class NovelAudio : MonoBehaviour
{
	#region se
	public void DoPlaySe(Dictionary<string, string> attr)
	{
		string storage = "";
		float volume = 1.0f;

		foreach(var kvp in attr)
		{
			string key = kvp.Key;
			string val = kvp.Value;
			if(key == "storage")
			{
				storage = val;
				continue;
			}
			if(key == "volume")
			{
				// Out-of-range volumes are clamped, so "1.5" plays at 1.0. float.Parse throws on
				// text that is not a number.
				volume = Mathf.Clamp(float.Parse(val), 0.0f, 1.0f);
				continue;
			}
		}

		AudioManager.gi().Play2dSe(storage, volume, 1.0f);
	}
	#endregion
	#region bgm
	public void DoStopBgm(Dictionary<string, string> attr)
	{
		AudioManager.gi().StopBgm();
	}
	public void DoPlayBgm(Dictionary<string, string> attr)
	{
		SoldanexNovel.RequireKeysCom(DoPlayBgm, attr, new []{"name"});
		#region Attr loading
		string name		= "";
		SoldanexDic.GetValue(out name, attr, "name");
		// No attribute is read into time, so PlayBgm always receives -1.
		float time		= -1.0f;
		#endregion
		// This check and RequireKeysCom only report through SoldanexNovel.Assert, so execution
		// goes on to parsing even when the name is absent.
		SoldanexNovel.Assert(string.IsNullOrEmpty(name) == false, "name[{0}] is not registered for bgm name", name);
		// Unknown names fall back to BgmList.NONE rather than failing.
		BgmList bgm = SoldanexEnum.Parse<BgmList>(name, BgmList.NONE);
		AudioManager.gi().PlayBgm(bgm, time, false);
	}
	#endregion
}
