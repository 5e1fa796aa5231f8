using UnityEngine;

using System;
using System.IO;

namespace SolveTo.Codecs
{
	/// <summary>
	/// Decoding class for JPG files
	/// </summary>
	internal class JpgDecoder : IContentDecoder
	{
		protected Texture2D	tex = new Texture2D(0,0);
		private string errorMessage = "";

		/// <summary>
		/// Width of the decoded image
		/// </summary>
		public int Width { get { return tex.width; } }

		/// <summary>
		/// Height of the decoded image
		/// </summary>
		public int Height { get { return tex.height; } }

		/// <summary>
		/// Does this content contain any animation?
		/// JPGs don't, but other formats might.
		/// </summary>
		/// <value><c>true</c> if this instance has animation; otherwise, <c>false</c>.</value>
		public bool HasAnimation { get { return false; } }

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The error message.</value>
		public string ErrorMessage { get { return errorMessage; } }

		/// <summary>
		/// Initalize the decoding
		/// </summary>
		/// <param name="s">Stream containing the data</param>
		/// <returns>true if everything worked, else false</returns>
		public bool Initialize(Stream s)
		{
			try
			{
				var data = new byte[s.Length];
				s.Read(data, 0, (int)s.Length);

				if (tex.LoadImage(data))
					return true;
				errorMessage = "Error reading JPG: the engine cannot load it";
				return false;
			}
			catch (Exception e)
			{
				errorMessage = "Error reading JPG: "+e.Message;
				return false;
			}
		}

		/// <summary>
		/// Decode data to the provided texture
		/// </summary>
		/// <param name="tex">Tex.</param>
		public int DecodeToTexture (Texture2D tex)
		{
			Color[] source = this.tex.GetPixels();
			Color[] target = tex.GetPixels();

			for (int y = 0; y < Height; ++y) {
				for (int x = 0; x < Width; ++x) {
					target [y * tex.width + x] = source [y * Width + x];
				}
			}

			tex.SetPixels (target);

            return -1;
		}		
	}
}
