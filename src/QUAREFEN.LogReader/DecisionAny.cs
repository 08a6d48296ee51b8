/*
 * Queue step that succeeds if any one of its conditions succeeds for a single input. Conditions
 * are tried in array order; the first success removes the step and is returned.
 */
using System;
using System.Collections.Generic;

namespace QUAREFEN.LogReader
{
	internal class DecisionAny<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Func<TInput, TOutput>[] conditions;

		public DecisionAny(Func<TInput, TOutput>[] conditions)
		{
			if (conditions.Length == 0)
				throw new ArgumentException("At least on item required");
			this.conditions = conditions;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			TOutput result = default(TOutput);
			foreach (var condition in this.conditions)
			{
				result = condition(input);
				if (result.Success)
				{
					queue.Remove(this);
					return result;
				}
			}
			// The constructor rejects an empty array, so at this point result holds the last
			// condition's failing result rather than the default.
			return result;
		}
	}
}
