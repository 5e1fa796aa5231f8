using System.Runtime.InteropServices;

using SolveTo.Http;

using UnityEngine;

using LitJson;

namespace SolveTo
{
    /// <summary>
    /// This is a proxy for the managing of the download of ad content, login...
    /// Atm., this is the proxy for wrapping the UNITY methods because on the WebPlayer
    /// downloads have to be handled through the unity framework.
    /// This could possibly be replaced by something simpler which doesn't use the unity
    /// framework itself.
    /// So by this we can run the ad server asynchronously if neccessary.
    /// In its current implementation we don't really use this special purpose network proxy, rather
    /// running asynchronous network calls through Unity.
    /// </summary>
    public interface IAdManagerProxy
    {
        /// <summary>
        /// Put any initialization in here
        /// </summary>
        void Initialize();

        /// <summary>
        /// Login at the Ad Server. This will handle the download in an asynchronous manner.
        /// </summary>
        void Login(bool forceRelogin);

        /// <summary>
        /// Check whether the login and user matching process is done...
        /// </summary>
        /// <returns></returns>
        bool LoginDone();

        /// <summary>
        /// Check whether the login process was succesful
        /// </summary>
        /// <returns></returns>
        bool LoginSuccessful();

        /// <summary>
        /// Call upon start (in case there is something to start...)
        /// </summary>
        void OnStart();

        /// <summary>
        /// Call upon end (in case there is sth to shut down...)
        /// </summary>
        void OnStop();

        /// <summary>
        /// Destructor equivalent
        /// </summary>
        void OnDestroy();
    }
}
