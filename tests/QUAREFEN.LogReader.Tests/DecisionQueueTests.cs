/*
 * Tests a decision queue that matches each input against the decisions at its front. Next returns
 * the success result when a decision takes the input. When none does, it returns the shared
 * failure result and keeps the waiting decision. The tests build queues with Require, Optional,
 * Decide, Custom, While, Repeat, If and InsertFirst. They feed strings and check each result, and
 * through Takes check that the queue ends empty. One test runs the same queue inside an Entry that
 * an EntryList feeds with lines.
 */
using System;
using System.Linq;
using QUAREFEN.LogReader.Models;
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class DecisionQueueTests
	{
		class Result : DecisionResult
		{
			public Result(bool success)
			{
				Success = success;
			}
		}

		/// <summary>
		/// A single shared failure instance, so a test can use Assert.Same to check that an empty
		/// queue returns exactly the failure result given to the constructor.
		/// </summary>
		static readonly Result Fail = new Result(false);

		static DecisionQueue<string, Result> Queue() => new DecisionQueue<string, Result>(new Result(true), Fail);

		/// <summary>
		/// Builds a condition that takes only the exact string; a miss returns the shared Fail and
		/// a hit returns a fresh success result.
		/// </summary>
		static Func<string, Result> Is(string expected) => input => input == expected ? new Result(true) : Fail;

		/// <summary>
		/// Each input is taken, in order, and the queue is empty at the end.
		/// </summary>
		static void Takes(DecisionQueue<string, Result> queue, params string[] inputs)
		{
			foreach (string input in inputs)
				Assert.True(queue.Next(input).Success, input);
			Assert.Equal(0, queue.Count);
		}

		[Fact]
		public void RequireWaitsForItsInputAndAnEmptyQueueFails()
		{
			var queue = Queue();
			queue.Require(Is("a"), Is("b"));

			// A mismatch fails but leaves the Require for a in place, so the a and b that follow
			// are still taken.
			Assert.False(queue.Next("b").Success);
			Takes(queue, "a", "b");
			Assert.Same(Fail, queue.Next("a"));
		}

		[Fact]
		public void OptionalIsSkippedWhenTheNextDecisionTakesTheInput()
		{
			var skipped = Queue();
			skipped.Optional(Is("a")).Require(Is("b"));
			Takes(skipped, "b");

			var taken = Queue();
			taken.Optional(Is("a")).Require(Is("b"));
			Takes(taken, "a", "b");
		}

		[Fact]
		public void DecideTakesAnyOfItsConditionsAndCustomStaysUntilItSucceeds()
		{
			var queue = Queue();
			queue.Decide(Is("a"), Is("b"));
			queue.Custom(Is("c"));

			Assert.True(queue.Next("b").Success);
			// An input that matches nothing fails without dropping the Custom decision, which
			// still takes c next.
			Assert.False(queue.Next("x").Success);
			Takes(queue, "c");
		}

		[Fact]
		public void WhileStaysUntilALaterDecisionTakesAnInput()
		{
			var queue = Queue();
			queue.While(Is("a"), x => x.Require(Is("b")));
			queue.Require(Is("c"));

			Assert.True(queue.Next("a").Success);
			// The loop's action comes first.
			Assert.False(queue.Next("c").Success);
			// Trace: a runs the body, b satisfies it, a loops again, b satisfies the body again,
			// and only then does c leave the loop and take the last Require.
			Takes(queue, "b", "a", "b", "c");
		}

		[Fact]
		public void RepeatExpandsItsActionUntilTheNextDecisionTakesTheInput()
		{
			var queue = Queue();
			queue.Repeat(x => x.Require(Is("a")));
			queue.Require(Is("c"));

			Takes(queue, "a", "a", "c");
		}

		[Theory]
		[InlineData("a", "b1", "b2")]
		[InlineData("c", "d")]
		[InlineData("x", "e")]
		public void IfInsertsTheFirstMatchingBranchAheadOfTheRest(string input, params string[] branch)
		{
			var queue = Queue();
			// Only the first matching branch is inserted: a queues b1 then b2, c queues d, and any
			// other input such as x falls to Else and queues e.
			queue.If(Is("a")).Then(x => x.Require(Is("b1")), x => x.Require(Is("b2")))
				.ElseIf(Is("c")).Then(x => x.Require(Is("d")))
				.Else(x => x.Require(Is("e")));
			queue.Require(Is("z"));

			Assert.True(queue.Next(input).Success);
			// The branch's decisions sit ahead of z, so z is refused until the branch is done.
			Assert.False(queue.Next("z").Success);
			foreach (string next in branch)
				Assert.True(queue.Next(next).Success, next);
			Takes(queue, "z");
		}

		class TextLine : Line
		{
		}

		class ElseEntry : Entry
		{
			public ElseEntry(Entry parent) : base(parent)
			{
				// With empty Then and Else branches, a line starting with a goes to the If and any
				// other line to the Else; after either, a line starting with b is required.
				Next.If(l => l.StartsWith("a")).Then().Else();
				Next.Require(l => l.StartsWith("b"));
			}
		}

		[Fact]
		public void AnEntrysElseTakesTheLineAndCreatesNoEntry()
		{
			var list = new EntryList();
			list.Entries.Add(new ElseEntry(list));

			Assert.True(list.IsNext(new TextLine { Message = "x" }));
			Assert.True(list.IsNext(new TextLine { Message = "b" }));
			Assert.Empty(list.PendingEntries);
			// The b line lands in the only UndefinedEntry under the ElseEntry.
			Assert.Equal("b", list.Entries.Single().Entries.OfType<UndefinedEntry>().Single().Lines.Single().Message);
		}

		[Fact]
		public void InsertFirstKeepsTheOrderOfConsecutiveCalls()
		{
			var queue = Queue();
			queue.Require(Is("z"));

			// The whole chain goes ahead of z, and a, b and c keep the order in which they were
			// added.
			queue.InsertFirst().Require(Is("a")).Optional(Is("b")).Require(Is("c"));

			Takes(queue, "a", "b", "c", "z");
		}
	}
}
