/*
 * Holds the headers and name-value parameters shared by HTTP messages. It also supplies defaults
 * for the rest (no entity, no expect-continue, not entity-enclosing), which subclasses override.
 */
using System.Collections.Generic;
using System.Net;


namespace SolveTo.Http
{
    public abstract class HttpMessageBase
    {
        private WebHeaderCollection m_headers = new WebHeaderCollection();
		private Dictionary<string, string> m_parameters = new Dictionary<string, string>();
        

		public virtual WebHeaderCollection Headers
        {
            get
            {
                return m_headers;
            }
            set
            {
                m_headers = value;
            }
		}
        public Dictionary<string, string> Parameters
        {
            get
            {
                return m_parameters;
            }
            set
            {
                m_parameters = value;
            }
        }
        /// <summary>
        /// The base setter discards the value and the getter always returns null, so a message type
        /// must override both to carry a body.
        /// </summary>
        public virtual HttpEntity Entity
		{
            get
			{
                return null;
            }
            set
			{
            }
        }
        public virtual bool ExpectContinue
		{
            get
			{
                return false;
            }
        }
		public virtual bool IsHttpEntityEnclosingRequest
		{
			get
			{
				return false;
			}
		}
    }
}
