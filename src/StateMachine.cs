namespace SolveTo
{
	/// <summary>
	/// Holds the current state and the state to enter on the next update.
	/// </summary>
	internal class StateMachine
	{
		private State currentState = null;
		private State nextState = null;

		internal void SetNextState(State state)
		{
			nextState = state;
		}

		internal State GetCurrentState()
		{
			return currentState;
		}

		internal State GetNextState()
		{
			return nextState;
		}

		/// <summary>
		/// Enters the pending next state, if any, then updates the current state.
		/// </summary>
		internal void Update(float time)
		{
			if (nextState != null)
			{
				State prevState = currentState;
				State state = nextState;
				nextState = null;

				if (prevState != null)
					prevState.OnLeave(state);
				currentState = state;
				state.OnEnter(prevState);
			}

			if (currentState != null)
				currentState.Update(time);
		}

		/// <summary>
		/// Leaves the current state and forgets both states.
		/// </summary>
		internal void Reset()
		{
			State state = currentState;
			currentState = null;
			nextState = null;

			if (state != null)
				state.OnLeave(null);
		}
	}
}
