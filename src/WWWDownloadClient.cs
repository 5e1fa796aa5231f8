/*
 * Runs one HTTP request through Unity's WWW object behind the IDownloadClient polling contract.
 * Start builds either a GET or a form POST, and Retry sends it again with the stored arguments.
 * Callers poll IsDone. When a filepath was given, the first poll after WWW finishes starts an
 * asynchronous file write, and IsDone stays false until the write callback sets fileWritten,
 * unless an error occurred. Response is built on the first read after IsDone turns true and is
 * cached until Retry clears it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Net;

using SolveTo.Http;
using SolveTo.Utils;

using UnityEngine;

using LitJson;

namespace SolveTo
{
    /// <summary>
    /// Http Download Client that uses Unity's WWW class
    /// </summary>
    public class WWWDownloadClient : IDownloadClient
    {
        /// <summary>
        /// Replaced on every Start, which disposes the previous instance first.
        /// </summary>
        private WWW www = null;
        private string url;
        private string filepath;
        /// <summary>
        /// Stops HasError from logging the same WWW error on every poll; it is reset once the error
        /// reads as empty again.
        /// </summary>
        private bool errorWasPrinted = false;
        private bool fileWriteInProgress = false;
        private bool fileWritten = false;

        private Download.Method method;
        private NameValueCollection parameters;
        private NameValueCollection additionalHeaders;

        private HttpResponse response = null;

        /// <summary>
        /// Get the HttpResponse for this download
        /// </summary>
        public override HttpResponse Response
        {
            get
            {
                // Before the download is done this returns whatever is cached, which is null on a
                // fresh or retried client, so callers must check IsDone first.
                if (IsDone && response == null)
                {
                    response = CreateResponse();
                }

                return response;
            }
        }

        /// <summary>
        /// Has the download finished?
        /// </summary>
        public override bool IsDone
        {
            get
            {
                // Not done until we have wrote the file to disk (in case there is one and no error)
                bool error = HasError;
                // Reading IsDone has a side effect: it starts the file write. The
                // fileWriteInProgress and fileWritten guards make sure per-frame polling starts
                // the write only once, and no file is written when the download failed.
                if (www != null && www.isDone && filepath != null && !fileWritten && !fileWriteInProgress && !error)
                {
                    SaveToFile(www.bytes, filepath);
                }

                // Example: with a filepath and no error, WWW is finished but the write is pending,
                // so this returns false. After FileWriteCallback runs it returns true. With an
                // error it returns true at once, and no file is written.
                return www != null && www.isDone && (filepath == null || fileWritten || error);
            }

            protected set
            {
            }
        }

        /// <summary>
        /// Has the download finished with an internal player error? (e.g. server connection, etc)
        /// </summary>
        public override bool HasError
        {
            get
            {
                // A null error and an empty error string both count as success.
                bool error = www != null && www.error != null && www.error != "";

                if (error && !errorWasPrinted)
                {
                    Logger.LogError(www.error);
                    errorWasPrinted = true;
                }
                else if (!error)
                    errorWasPrinted = false;

                return error;
            }

            protected set
            {
            }
        }

        /// <summary>
        /// Always a WWW client.
        /// </summary>
        public WWWDownloadClient()
        {
        }

        /// <summary>
        /// Set everything up and start the download
        /// </summary>
        public override void Start(string url, Download.Method method, NameValueCollection parameters, NameValueCollection additionalHeaders, string filepath)
        {
            this.url = url;
            this.filepath = filepath;
            this.method = method;
            this.parameters = parameters;
            this.additionalHeaders = additionalHeaders;

            if (www != null)
                www.Dispose();

            if (method == Download.Method.GET)
            {
                // A GET with extra headers needs the constructor that takes a null body plus a
                // header dictionary.
                if (additionalHeaders != null && additionalHeaders.Count > 0)
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>();

                    foreach (string k in additionalHeaders.AllKeys)
                    {
                        headers[k] = additionalHeaders[k];
                    }

                    www = new WWW(url, null, headers);
                }
                else
                {
                    www = new WWW(url);
                }
            }
            else
            {
                // POST REQUEST
                WWWForm form = new WWWForm();

                if (parameters != null)
                {
                    // Enumerating a NameValueCollection yields its keys, and each key becomes one
                    // form field.
                    foreach (string name in parameters)
                    {
                        form.AddField(name, parameters[name]);
                    }
                }

                if (additionalHeaders != null && additionalHeaders.Count > 0)
                {
                    Dictionary<string, string> headersTmp = new Dictionary<string, string>();
                    // The form's own headers are copied first, so any key also present in
                    // additionalHeaders is overwritten by the caller's value.
                    foreach (System.Collections.DictionaryEntry entry in form.headers)
                    {
                        headersTmp[entry.Key as string] = entry.Value as string;
                    }
                    byte[] data = form.data;

                    foreach (string k in additionalHeaders.AllKeys)
                    {
                        headersTmp[k] = additionalHeaders[k];
                    }
                    www = new WWW(url, data, headersTmp);
                }
                else
                {
                    www = new WWW(url, form);
                }
            }
        }

        public override void Retry()
        {
            // Clearing these makes the next IsDone and Response calls work on the new WWW instead
            // of returning the old result.
            response = null;
            fileWritten = false;
            Start(url, method, parameters, additionalHeaders, filepath);
        }

        /// <summary>
        /// Create the HttpResponse for the WWW return
        /// </summary>
        /// <returns></returns>
        private HttpResponse CreateResponse()
        {
            HttpResponse response = new HttpResponse();

            response.Entity = new HttpEntity();
            // Protocol-relative URLs such as "//host/path" get "http:" prepended so that Uri can
            // parse them.
            response.RequestUri = new Uri(url.StartsWith("//") ? "http:" + url : url);

            try
            {
                if (www.error != null)
                {
                    Logger.LogError(www.error);
                    // 666 is not a real HTTP status; any caller that checks for 200 treats it as a
                    // failure.
                    response.ResponseCode = 666;
                }
                else
                {
                    response.Headers = new WebHeaderCollection();

                    foreach (KeyValuePair<string, string> kvp in www.responseHeaders)
                        response.Headers.Add(kvp.Key, kvp.Value);

                    response.Entity.ContentLength = www.size;
                    response.Entity.ContentType = EntityUtils.GetContentType(response.Headers);

                    // We don't want to load extra files into RAM that is supposed to be in the local cache
                    // If (for whatever reason) we want to load it into RAM, use filepath = null and do it afterwards
                    if (filepath == null)
                        response.Entity.Content = www.bytes;
                    else
                        response.Entity.Content = new byte[0];

                    response.ResponseCode = 200;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CreateResponse: " + e.Message);
                response.ResponseCode = 666;
            }

            return response;
        }

        private void SaveToFile(byte[] data, string filepath)
        {
            // FileMode.CreateNew makes the constructor throw if the file already exists, and that
            // exception leaves through the IsDone getter that called this method.
            FileStream file = new FileStream(filepath, FileMode.CreateNew);
            fileWriteInProgress = true;
            file.BeginWrite(data, 0, data.Length, FileWriteCallback, file);
        }

        private void FileWriteCallback(IAsyncResult result)
        {
            // The stream is passed as the async state so the callback can close it. The flags are
            // set afterwards, so IsDone only reports true once the file is closed.
            FileStream fs = (FileStream)result.AsyncState;
            fs.Close();
            fileWritten = true;
            fileWriteInProgress = false;
        }
    }
}
