using System.Collections.Specialized;
using System.Runtime.InteropServices;

using SolveTo.Http;

using UnityEngine;

using LitJson;

namespace SolveTo
{
    /// <summary>
    /// This is not really a "real" implementation because Unity's WWW class won't let you really choose when to start
    /// downloads. This is fine for the WebPlayer, but for other deployment targets we need another implementation.
    /// </summary>
    public abstract class IDownloadClient
    {
        public abstract HttpResponse Response { get; }

        /// <summary>
        /// Is the download done?
        /// </summary>
        public abstract bool IsDone { get; protected set; }

        /// <summary>
        /// Having encountered any error?
        /// </summary>
        public abstract bool HasError { get; protected set; }

        /// <summary>
        /// Let the client handle the download.
        /// In case we want to write the response content to a file, supply the parameter filepath.
        /// This way the client can take care of writing the data to file all by itself.
        /// </summary>
        /// <param name="url">Url.</param>
        /// <param name="method">Method.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="headers">Headers.</param>
        abstract public void Start(string url, Download.Method method, NameValueCollection parameters, NameValueCollection headers, string filepath);

        /// <summary>
        /// Retry this download / start it again
        /// </summary>
        abstract public void Retry();
    }
}
