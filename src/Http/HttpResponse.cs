/*
 * Adds a status code, the request URI and a stored entity to the shared message fields, and
 * resolves the Location header for redirects.
 */
using System;


namespace SolveTo.Http
{
    public class HttpResponse : HttpMessageBase
    {
		int m_responseCode = 0;
		Uri m_requestUri = null;
        HttpEntity m_entity = null;
        
        public HttpResponse()
        {
		}
		
		public int ResponseCode
		{
			get
			{
				return m_responseCode;
			}
			set
			{
				m_responseCode = value;
			}
		}
		
		public Uri RequestUri
		{
			get
			{
				return m_requestUri;
			}
			set
			{
				m_requestUri = value;
			}
		}
		
		public override HttpEntity Entity
		{
			get
			{
				return m_entity;
			}
			set
			{
				m_entity = value;
			}
		}
		
		public string Location
		{
			get
			{
				if (Headers != null && Headers["Location"] != null)
				{
					try
					{
						// An absolute Location is returned as is. A relative one makes this
						// constructor throw and is then resolved against m_requestUri, so
						// RequestUri must be set before a relative redirect is read.
						return new Uri(Headers["Location"]).AbsoluteUri;
					}
					catch 
					{
						return new Uri(m_requestUri, Headers["Location"]).AbsoluteUri;
					}
				}
				return string.Empty;
			}
		}
    }
}
