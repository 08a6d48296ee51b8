/*
 * Queue step that repeats a block of steps. It first offers the input to the following step and is
 * dropped if that succeeds. Otherwise it inserts a fresh copy of the block ahead of itself and
 * evaluates the input again from the queue's head.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREFEN.LogReader
{
	internal class DecisionRepeat<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Action<IDecisionCommands<TInput, TOutput>> action;
		private bool alreadyInserted;

		public DecisionRepeat(Action<IDecisionCommands<TInput, TOutput>> action)
		{
			this.action = action;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			// queue.Next can reach this step again while it is still running, for example when the
			// block inserts nothing or its steps pass the input on. The flag makes that nested
			// call fail with DefaultFail instead of inserting another copy.
			if (alreadyInserted)
				return queue.DefaultFail;

			var peek = nextDecisions.FirstOrDefault(); 
			nextDecisions.RemoveAt(0);
			var next = nextDecisions.FirstOrDefault();
			if (next != null)
			{
				var resultNext = next.GetResult(input, queue, nextDecisions);
				if (resultNext.Success)
				{
					queue.Remove(this);
					return resultNext;
				}
			}
			if (peek != null)
				nextDecisions.Insert(0, peek);
			try
			{
				alreadyInserted = true;
				action(queue.InsertFirst());
				return queue.Next(input);
			}
			finally
			{
				// Reset in finally so the step can insert again on a later input, even when a step
				// threw.
				alreadyInserted = false;
			}
		}
	}
}
