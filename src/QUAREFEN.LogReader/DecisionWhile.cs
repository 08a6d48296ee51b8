/*
 * Loop step. While the condition succeeds, it inserts its body actions ahead of itself and stays
 * queued, so the condition is checked again once the body steps are consumed. When the condition
 * fails, the input is offered to the following step. That step ends the loop only if it succeeds;
 * otherwise the loop stays and the failing result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader
{
	internal class DecisionWhile<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		private readonly Func<TInput, TOutput> condition;
		private readonly Action<IDecisionCommands<TInput, TOutput>>[] actions;

		public DecisionWhile(Func<TInput, TOutput> condition, Action<IDecisionCommands<TInput, TOutput>>[] actions)
		{
			this.condition = condition;
			this.actions = actions;
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			var result = condition(input);
			if (result.Success)
			{
				var insertQueue = queue.InsertFirst();
				this.actions.ForEach(x => x(insertQueue));
				// Not removing itself here is what makes the step repeat.
				return result;
			}
			else
			{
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
			}
			return result;
		}
	}
}
