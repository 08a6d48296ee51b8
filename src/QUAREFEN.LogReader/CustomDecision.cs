/*
 * Wraps any function as a single queue step that is evaluated on each input it receives. It
 * removes itself from the queue only when the returned result reports success, so a failing step
 * stays queued and is tried again.
 */
using System;
using System.Collections.Generic;

namespace QUAREFEN.LogReader
{
	internal class CustomDecision<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Func<TInput, TOutput> action;

		public CustomDecision(Func<TInput, TOutput> action)
		{
			this.action = action;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			var result = action(input);
			if (result.Success)
				queue.Remove(this);
			return result;
		}
	}
}
