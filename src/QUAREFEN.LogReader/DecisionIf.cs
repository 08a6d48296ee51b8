/*
 * Queue step for an if / else-if / else chain filled in by DecisionIfSyntax. Each branch pairs a
 * condition with actions, and the winning branch's actions are inserted at the front of the queue.
 * If no branch matches, the step lets the following queued step try the input and stays in place
 * unless that step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader
{
	internal class DecisionIf<TInput, TOutput> : Decision<TInput, TOutput> where TOutput : DecisionResult
	{
		public List<Tuple<Func<TInput, TOutput>, Action<IDecisionCommands<TInput, TOutput>>[]>> Ifs { get; }

		public DecisionIf()
		{
			this.Ifs = new List<Tuple<Func<TInput, TOutput>, Action<IDecisionCommands<TInput, TOutput>>[]>>();
		}

		public TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions)
		{
			TOutput result = default(TOutput);

			foreach (Tuple<Func<TInput, TOutput>, Action<IDecisionCommands<TInput, TOutput>>[]> @if in this.Ifs)
			{
				// A null condition marks the Else branch and is treated as the queue's
				// DefaultSuccess result.
				if (@if.Item1 == null)
					result = queue.DefaultSuccess;
				else
					result = @if.Item1(input);
				if (result.Success)
				{
					queue.Remove(this);
					// Branch actions are inserted ahead of the remaining entries in the order
					// given, so their steps are the next ones asked.
					var insertQueue = queue.InsertFirst();
					@if.Item2.ForEach(x => x(insertQueue));
					return result;
				}
			}

			// nextDecisions is the queue's own list with this step first. Taking the first entry
			// off makes the following step the head when it is asked.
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
			// On failure the step is put back at the front, so the list is as it was before this
			// call.
			if (peek != null)
				nextDecisions.Insert(0, peek);
			return result;
		}
	}
}
