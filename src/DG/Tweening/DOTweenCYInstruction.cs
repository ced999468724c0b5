/*
 * Coroutine wait objects that each hold one tween and keep a Unity coroutine suspended until a
 * condition on that tween holds. Every condition also requires `t.active`, so killing the tween
 * always releases the waiting coroutine.
 */
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenCYInstruction
	{
		public class WaitForCompletion : CustomYieldInstruction
		{
			private readonly Tween t;

			/// <summary>
			/// Stops waiting on completion, or when the tween is killed before it completes.
			/// </summary>
			public override bool keepWaiting => t.active && !t.IsComplete();

			public WaitForCompletion(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForRewind : CustomYieldInstruction
		{
			private readonly Tween t;

			/// <summary>
			/// Waits until the tween has played once, and then until position times (completed
			/// loops + 1) drops to zero or below.
			/// </summary>
			public override bool keepWaiting => t.active && (!t.playedOnce || t.position * (t.CompletedLoops() + 1) > 0f);

			public WaitForRewind(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForKill : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting => t.active;

			public WaitForKill(Tween tween)
			{
				t = tween;
			}
		}

		public class WaitForElapsedLoops : CustomYieldInstruction
		{
			private readonly Tween t;
			private readonly int elapsedLoops;

			/// <summary>
			/// With an elapsedLoops of zero or less, this never waits.
			/// </summary>
			public override bool keepWaiting => t.active && t.CompletedLoops() < elapsedLoops;

			public WaitForElapsedLoops(Tween tween, int elapsedLoops)
			{
				t = tween;
				this.elapsedLoops = elapsedLoops;
			}
		}

		public class WaitForPosition : CustomYieldInstruction
		{
			private readonly Tween t;
			private readonly float position;

			/// <summary>
			/// The position is scaled by (completed loops + 1). With position 0.5 and one completed
			/// loop the product is 1.0, so a target of 0.8 counts as reached.
			/// </summary>
			public override bool keepWaiting => t.active && t.position * (t.CompletedLoops() + 1) < position;

			public WaitForPosition(Tween tween, float position)
			{
				t = tween;
				this.position = position;
			}
		}

		public class WaitForStart : CustomYieldInstruction
		{
			private readonly Tween t;

			public override bool keepWaiting => t.active && !t.playedOnce;

			public WaitForStart(Tween tween)
			{
				t = tween;
			}
		}
	}
}
