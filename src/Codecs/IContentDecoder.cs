using System.IO;

using UnityEngine;

namespace SolveTo.Codecs
{
	/// <summary>
	/// Common interface for all content decoders
	/// </summary>
	internal interface IContentDecoder
	{
		/// <summary>
		/// Width of the decoded content
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Height of the decoded content
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Does this content contain any animation?
		/// </summary>
		bool HasAnimation { get; }

		/// <summary>
		/// Gets the error message.
		/// </summary>
		string ErrorMessage { get; }

		/// <summary>
		/// Initalize the decoding
		/// </summary>
		/// <param name="s">Stream containing the data</param>
		/// <returns>true if everything worked, else false</returns>
		bool Initialize(Stream s);

		/// <summary>
		/// Decode data to the provided texture
		/// </summary>
		/// <param name="tex">Tex.</param>
		int DecodeToTexture(Texture2D tex);
	}
}
