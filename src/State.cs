namespace SolveTo
{
	/// <summary>
	/// A state of a <see cref="StateMachine"/>; the machine calls OnEnter and OnLeave when it switches
	/// and Update while the state is the current one.
	/// </summary>
	internal abstract class State
	{
		internal string name;
		internal bool active = false;

		internal State(string name)
		{
			this.name = name;
		}

		internal string GetName()
		{
			return name;
		}

		internal abstract void Update(float time);

		internal abstract void OnEnter(State prevState);

		internal abstract void OnLeave(State nextState);
	}
}
