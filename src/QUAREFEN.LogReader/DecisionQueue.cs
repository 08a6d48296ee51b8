/*
 * Ordered list of decision steps that is fed one input at a time. Next hands the input to the
 * first step, which removes itself on success and may insert steps at the front or pass the input
 * to the step after it. The builder methods append steps at the end, while InsertFirst returns a
 * helper that inserts at the front in call order. DefaultSuccess and DefaultFail are the results
 * used when a branch needs no condition or nothing can be tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREFEN.LogReader
{
	public class DecisionQueue<TInput, TOutput> : IDecisionCommands<TInput, TOutput> where TOutput : DecisionResult
	{
		/// <summary>
		/// The first entry is the one Next asks. Steps receive this same list as nextDecisions and
		/// change it in place.
		/// </summary>
		private readonly List<Decision<TInput, TOutput>> decisions;

		public TOutput DefaultSuccess { get; }

		public TOutput DefaultFail { get; }

		public int Count => decisions.Count;

		public DecisionQueue(TOutput defaultSuccess, TOutput defaultFail)
		{
			DefaultSuccess = defaultSuccess;
			DefaultFail = defaultFail;
			decisions = new List<Decision<TInput, TOutput>>();
		}

		public TOutput Next(TInput input)
		{
			if (decisions.Count == 0)
				return DefaultFail;
			var decision = decisions.First();
			// The list itself is passed, not a copy, so removals and insertions made by the step
			// are what the next call sees.
			return decision.GetResult(input, this, decisions);
		}

		public IDecisionCommands<TInput, TOutput> Require(params Func<TInput, TOutput>[] conditions)
		{
			// Each condition becomes its own required step, so Require(a, b) needs a to succeed on
			// one input and b on a later one.
			foreach (var condition in conditions)
				decisions.Add(new DecisionRequire<TInput, TOutput>(condition));
			return this;
		}

		public void Decide(params Func<TInput, TOutput>[] conditions)
		{
			// Unlike Require, all conditions form one step, and a single input must satisfy any
			// one of them.
			decisions.Add(new DecisionAny<TInput, TOutput>(conditions));
		}

		public IDecisionCommands<TInput, TOutput> Optional(params Func<TInput, TOutput>[] conditions)
		{
			// Each condition becomes a separate optional step, skipped when it fails and the
			// following step succeeds.
			foreach (var condition in conditions)
				decisions.Add(new DecisionOptional<TInput, TOutput>(condition));
			return this;
		}

		public void While(Func<TInput, TOutput> condition, params Action<IDecisionCommands<TInput, TOutput>>[] actions)
		{
			// The loop step stays queued while its condition succeeds, with its body steps
			// inserted ahead of it each time.
			decisions.Add(new DecisionWhile<TInput, TOutput>(condition, actions));
		}

		public void Repeat(Action<IDecisionCommands<TInput, TOutput>> action)
		{
			decisions.Add(new DecisionRepeat<TInput, TOutput>(action));
		}

		public IDecisionIfWhenSyntax<TInput, TOutput> If(Func<TInput, TOutput> condition)
		{
			var decision = new DecisionIf<TInput, TOutput>();
			this.decisions.Add(decision);
			return new DecisionIfSyntax<TInput, TOutput>(decision, condition);
		}

		public void Custom(Func<TInput, TOutput> action)
		{
			decisions.Add(new CustomDecision<TInput, TOutput>(action));
		}

		public void Clear()
		{
			decisions.Clear();
		}

		public void Merge(DecisionQueue<TInput, TOutput> from)
		{
			// Appends the other queue's step objects after this queue's own steps; the other queue
			// keeps its list and its default results are not taken.
			decisions.AddRange(from.decisions);
		}

		public void Remove(Decision<TInput, TOutput> decision)
		{
			decisions.Remove(decision);
		}

		public IDecisionCommands<TInput, TOutput> InsertFirst()
		{
			// Each call returns a new helper starting at index 0, so the steps added through it go
			// ahead of all existing entries.
			return new InsertFirstHelper(this);
		}

		private class InsertFirstHelper : IDecisionCommands<TInput, TOutput>
		{
			private readonly DecisionQueue<TInput, TOutput> queue;
			/// <summary>
			/// Position for the next insertion; it grows with every insert so inserted steps keep
			/// call order, for example adding A then B to [X, Y] gives [A, B, X, Y].
			/// </summary>
			private int index;

			public InsertFirstHelper(DecisionQueue<TInput, TOutput> queue)
			{
				this.queue = queue;
				this.index = 0;
			}

			public IDecisionCommands<TInput, TOutput> Require(params Func<TInput, TOutput>[] conditions)
			{
				foreach (var condition in conditions)
					queue.decisions.Insert(this.index++, new DecisionRequire<TInput, TOutput>(condition));
				return this;
			}

			public void Decide(params Func<TInput, TOutput>[] conditions)
			{
				queue.decisions.Insert(this.index++, new DecisionAny<TInput, TOutput>(conditions));
			}

			public IDecisionCommands<TInput, TOutput> Optional(params Func<TInput, TOutput>[] conditions)
			{
				foreach (var condition in conditions)
					queue.decisions.Insert(this.index++, new DecisionOptional<TInput, TOutput>(condition));
				return this;
			}

			public void While(Func<TInput, TOutput> condition, params Action<IDecisionCommands<TInput, TOutput>>[] actions)
			{
				queue.decisions.Insert(this.index++, new DecisionWhile<TInput, TOutput>(condition, actions));
			}

			public IDecisionIfWhenSyntax<TInput, TOutput> If(Func<TInput, TOutput> condition)
			{
				var decision = new DecisionIf<TInput, TOutput>();
				queue.decisions.Insert(this.index++, decision);
				return new DecisionIfSyntax<TInput, TOutput>(decision, condition);
			}

			public void Custom(Func<TInput, TOutput> action)
			{
				queue.decisions.Insert(this.index++, new CustomDecision<TInput, TOutput>(action));
			}

			public void Repeat(Action<IDecisionCommands<TInput, TOutput>> action)
			{
				queue.decisions.Insert(this.index++, new DecisionRepeat<TInput, TOutput>(action));
			}
		}
	}
}
