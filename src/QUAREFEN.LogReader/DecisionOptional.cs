/*
 * Queue step that may be skipped. If its condition fails, the input is offered to the following
 * queued step. The optional step leaves the queue when either succeeds. If both fail, it stays at
 * the front and its own failing result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREFEN.LogReader
{
	internal class DecisionOptional<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Func<TInput, TOutput> condition;

		public DecisionOptional(Func<TInput, TOutput> condition)
		{
			this.condition = condition;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			var result = condition(input);
			if (result.Success)
			{
				queue.Remove(this);
				return result;
			}
			// Removing this step first makes the following step the head, so optional steps in a
			// row can pass one input down the chain.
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
			return result;
		}
	}
}
