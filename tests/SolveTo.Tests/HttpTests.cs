/*
 * Checks how EntityUtils turns an entity's bytes into text with the charset named in its content
 * type, and how it reads Content-Length, Content-Type and hex numbers from headers.
 */
using System;
using System.Net;
using SolveTo.Http;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Reading bodies and headers of the ad network's answers.</summary>
	public class HttpTests
	{
		private static readonly byte[] Latin1 = { 0x63, 0x61, 0x66, 0xE9 };
		private static readonly byte[] Utf8 = { 0x63, 0x61, 0x66, 0xC3, 0xA9 };

		private static string Text(string contentType, byte[] content)
		{
			return EntityUtils.ToString(new HttpEntity { ContentType = contentType, Content = content });
		}

		[Fact]
		public void ToStringDecodesWithTheCharsetOfTheContentType()
		{
			Assert.Equal("café", Text("text/plain; charset=iso-8859-1; x", Latin1));
			// Charset names and parameters match without regard to case.
			Assert.Equal("café", Text("TEXT/PLAIN; CHARSET=ISO-8859-1", Latin1));
			// These three cases pass the Utf8 bytes, so the expected text shows that a quoted,
			// unknown or absent charset falls back to UTF-8.
			Assert.Equal("café", Text("text/plain; charset=\"iso-8859-1\"", Utf8));
			Assert.Equal("café", Text("text/plain; charset=x-no-such-charset", Utf8));
			Assert.Equal("café", Text(null, Utf8));
			// Null content and a null entity both give an empty string rather than an exception.
			Assert.Equal("", Text("text/plain", null));
			Assert.Equal("", EntityUtils.ToString(null));
		}

		[Fact]
		public void HeaderValuesAreParsed()
		{
			WebHeaderCollection headers = new WebHeaderCollection();
			// With no headers the length is 0 and the type null, while a length that is not a
			// number throws.
			Assert.Equal(0, EntityUtils.GetContentLength(headers));
			Assert.Null(EntityUtils.GetContentType(headers));
			headers["Content-Length"] = "1234";
			Assert.Equal(1234, EntityUtils.GetContentLength(headers));
			headers["Content-Length"] = "many";
			Assert.Throws<FormatException>(() => EntityUtils.GetContentLength(headers));
			Assert.Equal(26, EntityUtils.ConvertHexToInt("1A"));
			// A 0x prefix is not accepted and, like null, yields 0 instead of throwing.
			Assert.Equal(0, EntityUtils.ConvertHexToInt("0x1A"));
			Assert.Equal(0, EntityUtils.ConvertHexToInt(null));
		}
	}
}
