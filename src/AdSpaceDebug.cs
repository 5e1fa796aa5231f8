using SolveTo.Utils;

using UnityEngine;
using LitJson;

using SolveTo.Geometry2D;

/// <summary>
/// Debugging class to start debug rendering
/// </summary>
public class AdSpaceDebug : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    void OnPostRender()
    {
        if (SolveTo.AdManager.IsValid())
        {
            SolveTo.AdManager.DrawDebug();
        }
    }
}
