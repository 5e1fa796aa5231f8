/*
 * Keeps one shared list of ad content entries keyed by URL, so ad spaces that request the same URL
 * share one entry and each adds its own callback. Requests reuse a cached entry or append a new
 * one. Update advances every entry. Remove detaches an ad space and disposes the entry once no
 * space uses it. The totals sum across the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolveTo
{
	/// <summary>
	/// Pairs the ad space with the delegate to call for it, so one content entry can notify each
	/// space that asked.
	/// </summary>
	internal struct RequestCallback
	{
		internal RequestDelegate callback;
		internal AdSpace adSpace;


        internal RequestCallback(AdSpace adSpace, RequestDelegate callback)
		{
			this.adSpace = adSpace;
			this.callback = callback;
		}
	}

	internal static class AdContentManager
	{
		static List<AdContent> adContentList = new List<AdContent>();
        enum InternalIds : uint {
            LOW = 1, HIGH = uint.MaxValue
        }
        static List<uint> internalIdsAssigned = new List<uint>();


        internal static bool IsInternalId(uint id) {
            return (id >= (uint)InternalIds.LOW && id <= (uint)InternalIds.HIGH);
        }
        
	    internal static uint GetInternalId() {
	        // Scans upward from 1 and assigns and returns the lowest id not yet in internalIdsAssigned;
	        // 0 comes back only when every id below uint.MaxValue is taken.
	        for (uint id = (uint)InternalIds.LOW; id < (uint)InternalIds.HIGH; ++id) {
                if(!internalIdsAssigned.Contains(id)) {
                    internalIdsAssigned.Add(id);
	                return id;
                }
	        }
	        return 0;
	    }


		internal static string RequestDummyAdContent(int adSpaceCategory, int bannerID, AdFormat adFormat, int width, int height, TextureFormat textureFormat, RequestCallback callback)
		{
			// A request with the DUMMY bit set becomes DUMMY; every other bit pattern becomes
			// AD_NORMAL.
			AdSpaceCategory category = (adSpaceCategory & (int)AdSpaceCategory.DUMMY ) != 0 ? AdSpaceCategory.DUMMY : AdSpaceCategory.AD_NORMAL;
		
			// The URL is the cache key. For example, 320 by 50 with the DUMMY bit gives
			// "dummy_320_50_DUMMY", so requests with equal size and category share one entry.
			string url = "dummy_" + width + "_" + height + "_" + category;

			RequestAdContent(url, bannerID, category, adFormat, width, height, textureFormat, callback, true);

            return url;
		}


		internal static void RequestAdContent(string url, int bannerId, AdSpaceCategory adContentCategory, AdFormat adFormat, int width, int height, TextureFormat textureFormat, RequestCallback callback, bool cacheable)

		{
			// Non-cacheable requests skip the lookup and always append, so the list can hold
			// several entries with one URL, and Find returns the first of them.
			AdContent adContent = (cacheable) ? Find(url) : null;
			
            if (adContent != null) {

				// Only the first request to find an UNKOWN entry sets its format, size and
				// category; later requests keep those settings and just add their callback.
				if (adContent.State == AdContent.AdContentState.UNKOWN) {
                    adContent.AdSpaceCategory = adContentCategory;
					adContent.BannerID = bannerId;
                    adContent.textureFormat = textureFormat;
					adContent.AdFormat = adFormat;
					adContent.width = width;
					adContent.height = height;
					adContent.State = AdContent.AdContentState.IDLE;
					adContent.IsDummy = url.StartsWith("dummy");
				}	

                adContent.AddCallback(callback);

			} else {
                AdContent newAc = new AdContent(url, bannerId, adContentCategory, adFormat, textureFormat, width, height, callback);
                adContentList.Add(newAc);
			}
		}

		internal static void Update()
		{
			// The list must not change during this loop, or List enumeration throws.
			foreach (var adContent in adContentList) {
				adContent.Update();
			}

		}

		private static AdContent Find(AdContent match) 
		{
			foreach (var adContent in adContentList) {
				if (match  == adContent) {
					return adContent;
				}
			}
			return null;
		}

		private static AdContent Find(string match) 
		{
            foreach (var adContent in adContentList) {
				if (match == adContent.url) {
					return adContent;
				}
			}
			return null;
		}

		internal static void Remove(AdContent adContent, AdSpace adSpace)
		{
			if (adContent != null && adContentList.Contains(adContent) ) {

				adContent.RemoveAdSpace(adSpace);
						
				if (adContent.GetAdSpaceCount() == 0) {
					// AD_VISIBILITY content is disposed but stays in the list, so Find and the
					// totals still reach it.
					if (adContent.AdSpaceCategory != AdSpaceCategory.AD_VISIBILITY) {
                        adContentList.Remove(adContent);
                    }

                    adContent.Dispose();
				}
			}
		}

		internal static float GetTotalViewTime()
		{
			float totalViewTime = 0.0f;

            foreach (var adContent in adContentList) {
				totalViewTime += adContent.GetTotalViewTime();
			}

			return totalViewTime;
		}

		internal static int GetTotalExposures()
		{
			int count = 0;
			
			foreach (var adContent in adContentList) {
				count += adContent.GetTotalExposures();
			}
			return count;
		}
	}
}
