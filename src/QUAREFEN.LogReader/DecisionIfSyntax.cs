/*
 * Fluent builder that fills a DecisionIf's branch list. If supplies the first condition, Then
 * stores the pending condition with its actions, and Else adds a last branch with a null
 * condition. Branches are tried in the order Then and Else were called.
 */
using System;

namespace QUAREFEN.LogReader
{
	internal class DecisionIfSyntax<TInput, TOutput> : IDecisionIfWhenSyntax<TInput, TOutput>, IDecisionElseSyntax<TInput, TOutput>
		where TOutput : DecisionResult
	{
		private readonly DecisionIf<TInput, TOutput> target;
		private Func<TInput, TOutput> condition;

		public DecisionIfSyntax(DecisionIf<TInput, TOutput> target, Func<TInput, TOutput> condition)
		{
			this.target = target;
			this.condition = condition;
		}

		public IDecisionElseSyntax<TInput, TOutput> Then(params Action<IDecisionCommands<TInput, TOutput>>[] actions)
		{
			target.Ifs.Add(Tuple.Create(condition, actions));
			return this;
		}

		public IDecisionIfWhenSyntax<TInput, TOutput> ElseIf(Func<TInput, TOutput> elseCondition)
		{
			// ElseIf only replaces the pending condition; nothing is stored until Then is called.
			condition = elseCondition;
			return this;
		}

		public void Else(params Action<IDecisionCommands<TInput, TOutput>>[] actions)
		{
			condition = null;
			this.target.Ifs.Add(Tuple.Create(condition, actions));
		}
	}
}
