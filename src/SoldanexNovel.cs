/*
 * Each log helper fetches the main NovelEngine. When one exists, StrWithNovel adds the current
 * script name and the last command to the formatted message, so a report points back to the script
 * that caused it. The RequireKeys variants check an attribute dictionary for required keys. On a
 * miss they report, through Assert, the calling command's method name and the key list. IsExist
 * and LoadScript locate novel script TextAssets among the resources.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Logging and key checks for script commands; every message is emitted only when
/// SoldanexDebug.isDevelop is set, so release builds log nothing.
/// </summary>
public static class SoldanexNovel
{
	public static void Assert(bool condition, string format, params System.Object [] args)
	{
		NovelEngine ne = NovelEngine.GetMainInstance();
		if(SoldanexDebug.isDevelop)
		{
			Debug.Assert(condition, StrWithNovel(ne, format, args));
		}
	}
	public static void LogWarning(string format, params System.Object [] args)
	{
		NovelEngine ne = NovelEngine.GetMainInstance();
		if(SoldanexDebug.isDevelop)
		{
			// The built message is passed as an argument to "{0}", so braces inside it are not
			// read as format placeholders again. The engine is passed as the log's context object.
			Debug.LogWarningFormat(ne, "{0}", StrWithNovel(ne, format, args));
		}
	}
	public static void Warning(bool condition, string format, params System.Object [] args)
	{
		NovelEngine ne = NovelEngine.GetMainInstance();
		if(SoldanexDebug.isDevelop)
		{
			if(condition == false)
			{
				// This logs only when the condition is false, as the inverse of an assertion.
				Debug.LogWarningFormat(ne, "{0}", StrWithNovel(ne, format, args));
			}
		}
	}
	public static void LogError(string format, params object [] args)
	{
		NovelEngine ne = NovelEngine.GetMainInstance();
		if(SoldanexDebug.isDevelop)
		{
			Debug.LogErrorFormat(ne, "{0}", StrWithNovel(ne, format, args));
		}
	}

	static string StrWithNovel(NovelEngine ne, string format, params object [] args)
	{
		// With no engine, the message is only the formatted text, with no script or command
		// suffix.
		if(ne == null) { return string.Format(format, args); }
		KscParser script = ne.GetScript();
		string message = string.Format(format, args);
		string lastCommand = ne.GetLastCommand();
		// The result reads as message, then the last command in brackets, then the script name,
		// for example "need keys[name, ] ([playbgm] in intro)".
		return string.Format("{1} ([{2}] in {0})", script.GetNovelScrName(), message, lastCommand);
	}

	public static void RequireKeys(NovelEventCallback callback, Dictionary<string, string> attr, params string[] keys)
	{
		// Only this overload returns early on an empty key list; the other variants always call
		// HasKeys.
		if(keys.Length == 0) { return; }
		if(SoldanexDic.HasKeys(attr, keys) == false)
		{
			string signature = "";
			// Every key gets a trailing ", ", so keys {"name"} produce "name, ".
			foreach(var key in keys) { signature += string.Format("{0}, ", key); }
			SoldanexNovel.Assert(false, "{0} need keys[{1}]", callback.Method.Name, signature);
		}
	}

	public static void RequireKeysCom(NovelCommand func, Dictionary<string, string> attr, params string[] keys)
	{
		if(SoldanexDic.HasKeys(attr, keys) == false)
		{
			string signature = "";
			foreach(var key in keys) { signature += string.Format("{0}, ", key); }
			// The delegate's target method name, such as DoPlayBgm, identifies the command in the
			// message.
			SoldanexNovel.Assert(false, "{0} need keys[{1}]", func.Method.Name, signature);
		}
	}

	public static void RequireKeysCom<T>(NovelCommandT<T> func, Dictionary<string, string> attr, params string[] keys)
	{
		if(SoldanexDic.HasKeys(attr, keys) == false)
		{
			string signature = "";
			foreach(var key in keys) { signature += string.Format("{0}, ", key); }
			SoldanexNovel.Assert(false, "{0} need keys[{1}]", func.Method.Name, signature);
		}
	}

	public static void RequireKeys(string func_name, Dictionary<string, string> attr, params string[] keys)
	{
		if(SoldanexDic.HasKeys(attr, keys) == false)
		{
			string signature = "";
			foreach(var key in keys) { signature += string.Format("{0}, ", key); }
			SoldanexNovel.Assert(false, "{0} need keys[{1}]", func_name, signature);
		}
	}

	public static bool IsExist(string novel_path)
	{
		// IsExist adds the "NovelScript/" prefix itself, while LoadScript converts the path
		// through Ksc.NovelToResourcePath.
		var resource_path = string.Format("NovelScript/{0}", novel_path);
		return SoldanexResource.CalcIsExist<TextAsset>(resource_path);
	}

	public static TextAsset LoadScript(string novel_path)
	{
		string resource_path = Ksc.NovelToResourcePath(novel_path);
		return SoldanexResource.LoadSafe<TextAsset>(resource_path);
	}

}
