namespace QUAREFEN.LogReader
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Declare the decision maker.
    /// A decision maker can have several decisions.
    /// </summary>
    /// <typeparam name="TInput">Gets or sets the input parameters.</typeparam>
    /// <typeparam name="TOutput">Gets or sets the result type.</typeparam>
    public interface Decision<TInput, TOutput> where TOutput : DecisionResult
    {
        /// <summary>
        /// Tries to get the decision.
        /// </summary>
        /// <param name="input">Gets or sets the input.</param>
        /// <param name="queue">Gets or sets the decision queue.</param>
        /// <param name="nextDecisions">Gets or sets the next edecisions.</param>
        /// <returns>Returns the decision result.</returns>
        TOutput GetResult(TInput input, DecisionQueue<TInput, TOutput> queue, IList<Decision<TInput, TOutput>> nextDecisions);
    }

    /// <summary>
    /// Declares the decision commands.
    /// </summary>
    /// <typeparam name="TInput">Gets or sets the input of the decision queue.</typeparam>
    /// <typeparam name="TOutput">Gets or sets the resulting output of the decision quuee.</typeparam>
    public interface IDecisionCommands<TInput, TOutput> where TOutput : DecisionResult
    {
        /// <summary>
        /// If not true, the decision will stop here returning.
        /// </summary>
        /// <param name="conditions">Gets or sets conditions.</param>
        /// <returns>Returns these commands, so that calls chain.</returns>
        IDecisionCommands<TInput, TOutput> Require(params Func<TInput, TOutput>[] conditions);

        /// <summary>
        /// Decide for an result. If a valid result is found, the quuee will be finished and this result will be returned.
        /// </summary>
        /// <param name="conditions">Gets or sets conditions.</param>
        void Decide(params Func<TInput, TOutput>[] conditions);
        
        /// <summary>
        /// Ignore the result in all cases.
        /// </summary>
        /// <param name="conditions">Gets or sets conditions.</param>
        /// <returns>Returns these commands, so that calls chain.</returns>
        IDecisionCommands<TInput, TOutput> Optional(params Func<TInput, TOutput>[] conditions);

        /// <summary>
        /// Define a loop running until condition is valid.
        /// </summary>
        /// <param name="condition">Gets or sets the condition.</param>
        /// <param name="actions">Gets or sets the action to do in the loop.</param>
        void While(Func<TInput, TOutput> condition, params Action<IDecisionCommands<TInput, TOutput>>[] actions);

        /// <summary>
        /// Add an if condition with an sub decision queue as output.
        /// </summary>
        /// <param name="condition">Gets or sets the condition.</param>
        /// <returns>Returns the if expression.</returns>
        IDecisionIfWhenSyntax<TInput, TOutput> If(Func<TInput, TOutput> condition);

        /// <summary>
        /// Add a custom method for manipulations.
        /// </summary>
        /// <param name="action">Gets or sets the custom action to allows manipulations.</param>
        void Custom(Func<TInput, TOutput> action);

        /// <summary>
        /// Add a repeated decision.
        /// </summary>
        /// <param name="action">Gets or sets the action to add.</param>
        void Repeat(Action<IDecisionCommands<TInput, TOutput>> action);
    }

    /// <summary>
    /// Declare the if then syntax adn else syntax.
    /// </summary>
    /// <typeparam name="TInput">Gets or sets the input type.</typeparam>
    /// <typeparam name="TOutput">Gets or sets the output type.</typeparam>
    public interface IDecisionElseSyntax<TInput, TOutput> where TOutput : DecisionResult
    {
        /// <summary>
        /// Add an else if condition.
        /// </summary>
        /// <param name="condition">Gets or sets the condition.</param>
        /// <returns>Returns the if syntax.</returns>
        IDecisionIfWhenSyntax<TInput, TOutput> ElseIf(Func<TInput, TOutput> condition);

        /// <summary>
        /// Deinfe the else condition executed when previous if condition was not valid.
        /// </summary>
        /// <param name="actions">Gets or sets the actions to execute.</param>
        void Else(params Action<IDecisionCommands<TInput, TOutput>>[] actions);
    }

    /// <summary>
    /// Declare the if then syntax.
    /// </summary>
    /// <typeparam name="TInput">Gets or sets the input type.</typeparam>
    /// <typeparam name="TOutput">Gets or sets the output type.</typeparam>
    public interface IDecisionIfWhenSyntax<TInput, TOutput> where TOutput : DecisionResult
    {
        /// <summary>
        /// Define the then stop where to add the output to this sub decision queue.
        /// </summary>
        /// <param name="actions">Gets or sets the actions to add.</param>
        /// <returns>Returns the hen syntax.</returns>
        IDecisionElseSyntax<TInput, TOutput> Then(params Action<IDecisionCommands<TInput, TOutput>>[] actions);
    }
}
