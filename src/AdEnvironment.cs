using System;

namespace SolveTo
{
    /// <summary>
    /// Enum for the environments an ad can be shown in
    /// </summary>
    public enum AdEnvironment
    {
        UNSPECIFIED = 0,
        AD_3D = 1,
        AD_2D = 2,
        MENU = 3,
        SHOP = 4,
        APPLICATION_START = 5,
        APPLICATION_QUIT = 6,
        LOADINGSCREEN = 7,
        PRE_LEVEL = 8,
        POST_LEVEL = 9,
    }
}
