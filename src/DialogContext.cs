/*
 * A plain data holder with one public string field and no behavior.
 */
using UnityEngine;
using UniRx.Async;
using DG.Tweening;
using Constant;
using Debug = UnityEngine.Debug;

public class DialogContext
{
	/// <summary>
	/// Stays null until a caller assigns it, since no constructor sets it.
	/// </summary>
	public string mCancelButton;
}
