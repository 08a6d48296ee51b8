/*
 * Queue step that must match. Its condition is evaluated for each input it receives, and it leaves
 * the queue only on success. It never hands the input on, so the queue does not get past it while
 * it fails.
 */
using System;
using System.Collections.Generic;

namespace QUAREFEN.LogReader
{
	internal class DecisionRequire<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Func<TInput, TOutput> condition;

		public DecisionRequire(Func<TInput, TOutput> condition)
		{
			this.condition = condition;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			var result = condition(input);
			if (result.Success)
				queue.Remove(this);
			return result;
		}
	}
}
