/*
 * Delegate signatures shared across the program: parameterless boolean conditions and callbacks,
 * per-step callbacks that take time values, a float cost between two SoldanexNode values, model
 * builders and namers keyed by an int index, and novel command handlers that take a string
 * attribute dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate bool BoolCondition();
public delegate void DemoCallback();
public delegate bool EachFuncCondition();
public delegate void EachFuncTime(float time);
public delegate void EachFuncTimeMax(float time, float time_max);
public delegate void EachFuncTimeNrm(float nrm_time);
public delegate float HeulisticCost(SoldanexNode lhs, SoldanexNode rhs);
public delegate void InterstitialCallBack();
public delegate void KscProcessor(KscParser ksc_parser);
public delegate Transform ModelGenerateFunc(int idx);
public delegate string ModelNameFunc(int idx);
public delegate void NovelCommand(Dictionary<string, string> attributes);
/// <summary>
/// Generic form of NovelCommand that returns a value of type T.
/// </summary>
public delegate T NovelCommandT<T>(Dictionary<string, string> attributes);
