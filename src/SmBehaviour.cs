/*
 * Exposes the SmKeeper held in the serialized mSmKeeper field through GetSmKeeper.
 */
using UnityEngine;

//StateMachineを使うとき
public abstract class SmBehaviour : CacheBehaviour, IUseSm
{

	[SerializeField, Me( true )]
	SmKeeperObj mSmKeeper;
	public SmKeeper GetSmKeeper() { return mSmKeeper.Get; }
}
