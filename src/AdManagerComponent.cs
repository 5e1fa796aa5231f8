/*
 * Picks a platform helper when the object wakes, registers it with the platform, creates the
 * static AdManager from the inspector fields, and passes each engine message (Start, Update,
 * OnGUI, pause, quit) to the matching AdManager method. On web players it also starts a browser
 * query with this object's name. SetPageAddress and SetUserAgent receive the page's answers.
 */
using UnityEngine;

/// <summary>
/// Put this on one game object: it sets the platform, creates the AdManager and hands it the
/// engine's messages.
/// </summary>
public class AdManagerComponent : MonoBehaviour
{
    public KeyCode debugScrollHold1 = KeyCode.None;
    public KeyCode debugScrollHold2 = KeyCode.None;
    public KeyCode debugScrollUp = KeyCode.PageUp;
    public KeyCode debugScrollDown = KeyCode.PageDown;
    public KeyCode toggleDebugView = KeyCode.F1;
    public SolveTo.AdManager.VerboseMode verbose = SolveTo.AdManager.VerboseMode.VERBOSE_LEVEL_0;
    public bool debugging = false;
    public Vector2 debugViewInitPos = new Vector2(10, 100);
    public bool facebook = false;

    void Awake()
    {
        // iOS players get an iOSHelper and web players a WebPlayerHelper. Every other platform
        // gets the base PlatformHelper.
        SolveTo.Utils.PlatformHelper platformHelper = Application.platform == RuntimePlatform.IPhonePlayer ? new SolveTo.Utils.iOSHelper()
            : Application.isWebPlayer ? new SolveTo.Utils.WebPlayerHelper() : new SolveTo.Utils.PlatformHelper();
        SolveTo.Utils.PlatformHelper.SetPlatformHelper(platformHelper);
        SolveTo.Utils.PlatformHelper.SetPlatform(Application.platform, facebook);
        // The helper and the platform are registered first, then the AdManager is created and
        // woken, all inside this Awake.
        SolveTo.AdManager.CreateInstance(debugScrollHold1, debugScrollHold2, debugScrollUp, debugScrollDown, toggleDebugView,
                                         verbose, debugging, debugViewInitPos, new SolveTo.AdManagerUnityProxy(), gameObject.name);
        SolveTo.AdManager.Awake();
        if (Application.isWebPlayer)
        {
            platformHelper.InitWebHelper();
            platformHelper.StartBrowserQueryInternal(gameObject.name);
        }
    }

    // The page's answer to the browser query.
    void SetPageAddress(string pageAddress)
    {
        ((SolveTo.Utils.WebPlayerHelper)SolveTo.Utils.PlatformHelper.GetPlatformHelper()).SetPageAddress(pageAddress);
    }

    /// <summary>
    /// Both setters cast the registered helper to WebPlayerHelper, so they work only after Awake
    /// has registered one on a web player; with any other helper the cast throws.
    /// </summary>
    void SetUserAgent(string userAgent)
    {
        ((SolveTo.Utils.WebPlayerHelper)SolveTo.Utils.PlatformHelper.GetPlatformHelper()).SetUserAgent(userAgent);
    }

    void Start()
    {
        SolveTo.AdManager.Start();
    }

    void Update()
    {
        SolveTo.AdManager.Update();
    }

    void OnGUI()
    {
        SolveTo.AdManager.OnGUI();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        SolveTo.AdManager.OnApplicationPause(pauseStatus);
    }

    void OnApplicationQuit()
    {
        SolveTo.AdManager.OnApplicationQuit();
    }
}
