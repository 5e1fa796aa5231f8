// Stand-in for the Unity engine (UnityEngine.Material): one pass, nothing compiled.
namespace UnityEngine
{
	/// <summary>A material made from shader source.</summary>
	public class Material : Object
	{
		public Material(string contents)
		{
			shader = new Shader();
		}

		public Shader shader { get; private set; }

		public int passCount { get { return 1; } }

		public bool SetPass(int pass)
		{
			return true;
		}
	}
}
