using System;

using SolveTo.Utils;

using UnityEngine;

namespace SolveTo
{
    /// <summary>
    /// Enum for all supported ad formats
    /// </summary>
    public enum AdFormat
    {
        // Will inline with UMP JSON
        FORMAT_UNKNOWN = 0,

        // Standard banner sizes inlining with UMP JSON format id
        // please make sure that this enumeration is in synch with UMP JSON
        BANNER_300x250 = 2,
        BANNER_320x50 = 3,
        BANNER_160x600 = 7,
        BANNER_728x90 = 8,
        INTERSTITIAL = 10,
    }

    /// <summary>
    /// Enum for all supported ad formats incl. video
    /// </summary>
    public enum AdFormatGUI
    {
        // Will inline with UMP JSON
        FORMAT_UNKNOWN = 0,

        // Standard banner sizes inlining with UMP JSON format id
        // please make sure that this enumeration is in synch with UMP JSON
        BANNER_300x250 = 2,
        BANNER_320x50 = 3,
        BANNER_160x600 = 7,
        BANNER_728x90 = 8,
        INTERSTITIAL = 10,
    }

    /// <summary>
    /// Enum for the ad formats usable in game.
    /// This is a subset of AdFormatGUI.
    /// </summary>
    public enum AdFormatGame
    {
        // Will inline with UMP JSON
        FORMAT_UNKNOWN = 0,

        // Standard banner sizes inlining with UMP JSON format id
        // please make sure that this enumeration is in synch with UMP JSON
        BANNER_300x250 = 2,
        BANNER_320x50 = 3,
        BANNER_160x600 = 7,
        BANNER_728x90 = 8,
    }

    /// <summary>
    /// Extension methods for the AdFormat enum.
    /// </summary>
    public static class AdFormatExtensions
    {
        /// <summary>
        /// Check if the given Ad Format is VIDEO format
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool IsVideo(this AdFormat format)
        {
            return (int)format >= 100 && (int)format <= 106;
        }

        /// <summary>
        /// Check if the given Ad Format is BANNER format
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool IsBanner(this AdFormat format)
        {
            return (int)format >= 1 && (int)format <= 10;
        }

        /// <summary>
        /// Get the actual dimension of an AdFormat
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static Vector2 GetDimensions(this AdFormat format)
        {
            return SolveTo.Utils.Utility.GetDimensions(format);
        }

        /// <summary>
        /// Check whether the AdFormat is valid for the platform the SDK took off from
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool IsValidForPlatform(this AdFormat format)
        {
            return PlatformHelper.IsValidForPlatform(format);
        }
    }
}
