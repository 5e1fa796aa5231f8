/*
 * Checks the order in which the state machine leaves, enters and updates states: setting a next
 * state only queues it, the following Update leaves the current state, enters the queued one and
 * updates it, and Reset leaves the current state and drops both.
 */
using System.Collections.Generic;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>The state machine as the ad manager and ad spaces switch their states with it.</summary>
	public class StateMachineTests
	{
		/// <summary>
		/// Shared by every recorder, so the calls of several states land in one ordered list.
		/// </summary>
		private readonly List<string> log = new List<string>();
		private readonly StateMachine machine = new StateMachine();

		/// <summary>
		/// Logs each callback with its own name and the other state's name, blank when that is
		/// null, and can queue a next state from OnEnter.
		/// </summary>
		private class Recorder : State
		{
			private readonly StateMachineTests test;
			internal State nextOnEnter;

			internal Recorder(string name, StateMachineTests test) : base(name)
			{
				this.test = test;
			}

			internal override void Update(float time)
			{
				test.log.Add(name + ".Update " + time);
			}

			internal override void OnEnter(State prevState)
			{
				test.log.Add(name + ".OnEnter " + prevState?.name);
				if (nextOnEnter != null)
					test.machine.SetNextState(nextOnEnter);
			}

			internal override void OnLeave(State nextState)
			{
				test.log.Add(name + ".OnLeave " + nextState?.name);
			}
		}

		[Fact]
		public void UpdateLeavesTheOldStateEntersThePendingOneThenUpdatesIt()
		{
			Recorder a = new Recorder("a", this), b = new Recorder("b", this);
			// Queuing alone calls nothing and leaves the current state null.
			machine.SetNextState(a);
			Assert.Empty(log);
			Assert.Null(machine.GetCurrentState());
			Assert.Same(a, machine.GetNextState());

			machine.Update(0.5f);
			machine.SetNextState(b);
			Assert.Same(a, machine.GetCurrentState());
			Assert.Same(b, machine.GetNextState());
			machine.Update(2f);

			// The first enter has no previous state, so its name is blank; each Update passes its
			// time only to the state current after the switch.
			Assert.Equal(new[] { "a.OnEnter ", "a.Update 0.5", "a.OnLeave b", "b.OnEnter a", "b.Update 2" }, log);
			Assert.Same(b, machine.GetCurrentState());
			Assert.Null(machine.GetNextState());
		}

		[Fact]
		public void StateSetInOnEnterIsEnteredOnTheFollowingUpdate()
		{
			Recorder a = new Recorder("a", this), b = new Recorder("b", this);
			// A state queued in OnEnter is not entered in the same Update, so a is still updated
			// once before b.
			a.nextOnEnter = b;
			machine.SetNextState(a);

			machine.Update(1f);
			Assert.Same(a, machine.GetCurrentState());
			Assert.Same(b, machine.GetNextState());
			machine.Update(1f);

			Assert.Equal(new[] { "a.OnEnter ", "a.Update 1", "a.OnLeave b", "b.OnEnter a", "b.Update 1" }, log);
		}

		[Fact]
		public void ResetLeavesTheCurrentStateAndForgetsBoth()
		{
			Recorder a = new Recorder("a", this), b = new Recorder("b", this);
			machine.SetNextState(a);
			machine.Update(1f);
			machine.SetNextState(b);

			machine.Reset();
			machine.Update(1f);

			// Reset calls OnLeave with no next state, and the Update after it finds nothing to
			// run.
			Assert.Equal(new[] { "a.OnEnter ", "a.Update 1", "a.OnLeave " }, log);
			Assert.Null(machine.GetCurrentState());
			Assert.Null(machine.GetNextState());
		}
	}
}
