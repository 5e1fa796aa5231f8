using UnityEngine;

namespace SolveTo.Codecs
{
	/// <summary>
	/// A factory that takes the content type returned by a request
	/// and returns a appropriate decoder. 
	/// </summary>
	internal static class DecoderFactory
	{
		/// <summary>
		/// Create a content transformation/decoding entity
		/// </summary>
		/// <param name="contentType">The content type.</param>
		/// <param name="type">Contains what kind of content is to be expected.</param>
		/// <returns>the decoder for the supplied content-type, or null</returns>
		public static IContentDecoder CreateDecoder(string contentType, out AdContent.AdContentType type)
		{
			if (contentType == "image/jpeg") {
				type = AdContent.AdContentType.JPG;
				return new JpgDecoder();
			} else if (contentType == "image/png") {
				type = AdContent.AdContentType.PNG;
				return new PngDecoder();
			} else if (contentType == "image/gif") {
				type = AdContent.AdContentType.GIF;
				return new GifDecoder();
			} else if (contentType == "audio/ogg") {
				type = AdContent.AdContentType.OGG;
				return null;
			} else {
				type = AdContent.AdContentType.UNKOWN;
				return null;
			}
		}
	}
}
