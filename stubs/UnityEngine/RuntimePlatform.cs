// Stand-in for the Unity engine (UnityEngine.RuntimePlatform): only the platforms the SDK names.
namespace UnityEngine
{
	/// <summary>The platforms the engine runs on.</summary>
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		IPhonePlayer = 8,
		Android = 11,
		BlackBerryPlayer = 22,
		MetroPlayerX86 = 18,
		MetroPlayerX64 = 19,
		MetroPlayerARM = 20
	}
}
