using UnityEngine;

/// <summary>
/// Put this on each GUI ad space: it creates the ad space for the platform's ad space id; the base
/// class hands it the engine's messages.
/// </summary>
public class AdSpaceGUIComponent : AdSpaceComponent
{
    /// <summary>Drawn before an ad arrives.</summary>
    public Texture2D defaultTexture = null;

    /// <summary>Offset in pixels from the object's place on screen.</summary>
    public Vector2 pixelInset = Vector2.zero;

    void Awake()
    {
        adSpaceID = GetPlatformAdSpaceID();
        adSpace = new SolveTo.AdSpaceGUI(name, adSpaceID, gameObject, debugging, initialize, defaultTexture, pixelInset, updateAd);
    }
}
