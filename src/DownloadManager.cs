/*
 * Download.Start registers each download here, and every Update call advances each pending
 * download and removes those that have finished.
 */
using System.Collections.Generic;
using SolveTo.Utils;

namespace SolveTo
{
	internal static class DownloadManager
	{
		private static List<Download> downloads = new List<Download>();
		internal static void Update(float time){

            //iterate backwards so finished downloads can be removed without allocation
            int count = downloads.Count;
            // The loop walks backwards so that RemoveAt only shifts entries that have already been
            // visited.
            while(count > 0) {
                count--;
				downloads[count].Update(time);
				if (downloads[count].IsDone)
				{
					downloads.RemoveAt(count);
				}
			}
        }

		internal static IDownloadClient GetDownloadClient(){

			return PlatformHelper.GetPlatformHelper ().GetDownloadClient ();

		}

		internal static void AddDownload(Download download){

			downloads.Add (download);

		}

	}

}
