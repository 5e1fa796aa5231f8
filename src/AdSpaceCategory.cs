using System;

namespace SolveTo
{
    /// <summary>
    /// Enum for all supported ad space categories
    /// </summary>
    public enum AdSpaceCategory
    {
        UNDEFINED = 0,
        OLD_IMPRESSIONS = 1,
        OLD_CLICKS = 2,
        OLD_ACTIONS = 3,
        AD_VISIBILITY = 4,
        AD_CLICKS = 8,
        AD_ACTIONS = 16,
        AD_LEADS = 32,
        AD_IMPRESSIONS = 64,
        AD_NORMAL = 128,
        DUMMY = 256,
        EXT_COUNTRY_DENIED = 512
    }

    public static class AdSpaceCategoryExtensions
    {
        /// <summary>
        /// Do AdSpaces of this category trigger a tracking event when clicked?
        /// </summary>
        /// <returns></returns>
        public static bool IsClickable(this AdSpaceCategory category)
        {
            return category == AdSpaceCategory.AD_CLICKS || category == AdSpaceCategory.AD_ACTIONS;
        }
    }
}
