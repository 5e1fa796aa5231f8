/*
 * Unity component that forwards lifecycle callbacks (rendering, visibility, enable/disable, GUI,
 * destruction) and its settings to the IAdSpace held in adSpace. That field starts null, and every
 * forwarder does nothing while it is null. The property setters always store the value locally and
 * push it into adSpace only if one exists, so values set earlier live only in the fields.
 * GetPlatformAdSpaceID picks one of four per-platform ids from the public fields.
 */
using UnityEngine;

public abstract class AdSpaceComponent : MonoBehaviour
{
    public int AdSpaceID
    {
        get { return adSpaceID; }
        // The field is written first so the value is kept while adSpace is null; an existing ad
        // space is updated at once.
        set { adSpaceID = value; if (adSpace != null) { adSpace.AdSpaceID = value; } }
    }

    public bool Debugging
    {
        get { return debugging; }
        set { debugging = value; if (adSpace != null) { adSpace.Debugging = debugging; } }
    }

    public bool Initialize
    {
        get { return initialize; }
        // Initialize maps onto the ad space's AutoInit flag, not onto a member of the same name.
        set { initialize = value; if (adSpace != null) { adSpace.AutoInit = initialize; } }
    }

    public bool UpdateAd
    {
        get { return updateAd; }
        set { updateAd = value; if (adSpace != null) { adSpace.UpdateAd = updateAd; } }
    }

    public SolveTo.IAdSpace GetAdSpace
    {
        get { return adSpace; }
    }

    public int adSpaceIDWeb = 0;
    public int adSpaceIDFacebook = 0;
    public int adSpaceIDWindows = 0;
    public int adSpaceIDMac = 0;

    protected int adSpaceID = 0;

    /// <summary>
    /// Serialized so debugging, initialize and updateAd can be set in the Inspector; all three
    /// default to true.
    /// </summary>
    [SerializeField]
    protected bool debugging = true;

    [SerializeField]
    protected bool initialize = true;

    [SerializeField]
    protected bool updateAd = true;

    protected SolveTo.IAdSpace adSpace = null;

    protected void OnRenderObject()
    {
        if (adSpace != null)
        {
            adSpace.OnRenderObject();
        }
    }

    protected void OnDestroy()
    {
        if (adSpace != null)
        {
            adSpace.OnDestroy();
        }
    }

    protected void OnBecameVisible()
    {
        if (adSpace != null)
        {
            adSpace.OnBecameVisible();
        }
    }

    protected void OnBecameInvisible()
    {
        if (adSpace != null)
        {
            adSpace.OnBecameInvisible();
        }
    }

    protected void OnEnable()
    {
        if (adSpace != null)
        {
            adSpace.OnEnable();
        }
    }

    protected void OnDisable()
    {
        if (adSpace != null)
        {
            adSpace.OnDisable();
        }
    }

    protected void OnGUI()
    {
        if (adSpace != null)
            adSpace.OnGUI();
    }
    /// <summary>
    /// Returns 0 for any platform other than these four, and also when the matching field is left
    /// at its default 0, so a caller cannot tell those two cases apart.
    /// </summary>
    public int GetPlatformAdSpaceID()
    {
        switch (SolveTo.Utils.PlatformHelper.GetInternalPlatform())
        {
            case SolveTo.Utils.PlatformHelper.Platform.OSXPlayer: 		return adSpaceIDMac;
            case SolveTo.Utils.PlatformHelper.Platform.WebPlayer: 		return adSpaceIDWeb;
            case SolveTo.Utils.PlatformHelper.Platform.Facebook: 		return adSpaceIDFacebook;
            case SolveTo.Utils.PlatformHelper.Platform.WindowsPlayer: 	return adSpaceIDWindows;
        }
        return 0;
    }
}
