namespace SolveTo.Tests
{
	/// <summary>Each test starts from a new scene and the SDK's statics set back.</summary>
	public abstract class SdkTest
	{
		protected SdkTest()
		{
			Game.Reset();
		}
	}
}
