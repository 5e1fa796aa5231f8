/*
 * The body of an HTTP message: its bytes and what the headers say of them.
 */


namespace SolveTo.Http
{
    public class HttpEntity
    {
        /// <summary>The body's bytes.</summary>
        public byte[] Content { get; set; }

        /// <summary>The Content-Type header, or null.</summary>
        public string ContentType { get; set; }

        /// <summary>The body's length in bytes.</summary>
        public long ContentLength { get; set; }

        /// <summary>The Content-Encoding header, or null.</summary>
        public string ContentEncoding { get; set; }
    }
}
