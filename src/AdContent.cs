#region usings

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using SolveTo.Codecs;
using SolveTo.Http;

#endregion

namespace SolveTo
{
	/// <summary>
	/// An adverticement content instance which can be requested and dispalyed later.
	/// Every request for an image with the same URL will grab the existing object.
	/// </summary>
	internal class AdContent : IDisposable
	{
		#region instance methodes



		#region IDisposable Members

		~AdContent()
		{
			Dispose ();
		}

		/// <summary>
		/// Starts the cooloff period for this ad content.
		/// </summary>
		/// <param name='adSpace'>
		/// The adspace which is starting the cooloff period.
		/// </param>
		/// <param name='currentTime'>
		/// The time at which the adcontent started the cooloff period.
		/// </param>
		internal void StartCoolOff(AdSpace adSpace, float currentTime)
		{
			foreach (AdSpace linkedSpace in adSpaces)
			{
				if (adSpace != linkedSpace)
				{
					linkedSpace.StartCoolOff(currentTime, false);
					linkedSpace.currentViewTime = 0;
				}
			}
		}

		/// <summary>
		/// Determines whether this ad content can be queued for sending to the server or not.
		/// Sending is possible if the advertisement has exceeded the maximum exposure threshold.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the ad content can send; otherwise, <c>false</c>.
		/// </returns>
		internal bool CanSend()
		{
			return currentViewTime >= Config.exposureThresholdMax;
		}

		/// <summary>
		/// Determines whether this ad content is trackable by the given <see cref="SolveTo.AdSpace"/> instance or not.
		/// Tracking is possible if no other <see cref="SolveTo.AdSpace"/> instance has started tracking this <see cref="SolveTo.AdContent"/> instance.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this ad content is trackable by the given adspace; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='adSpace'>
		/// The ad space which is asking for tracking permission.
		/// </param>
		internal bool IsTrackable(AdSpace adSpace)
		{
			if(trackingAdSpace == null){
				return true;
			}else return adSpace == trackingAdSpace;
		}

		/// <summary>
		/// Sets the tracking flag and the tracking <see cref="SolveTo.AdSpace"/> instance.
		/// </summary>
		/// <param name='adSpace'>
		/// The ad space which starts tracking.
		/// </param>
		internal void SetTracking(AdSpace adSpace){
			//only if not set
			if(trackingAdSpace == null){
				isTracking = true;
				trackingAdSpace = adSpace;
			}
		}

		/// <summary>
		/// Unsets the tracking flag and the tracking <see cref="SolveTo.AdSpace"/> instance.
		/// </summary>
		/// <param name='adSpace'>
		/// The ad space which stoped tracking.
		/// </param>
		internal void UnsetTracking(AdSpace adSpace){
			if(adSpace == trackingAdSpace){
				isTracking = false;
				trackingAdSpace = null;
			}
		}

		/// <summary>
		/// Increases the ad contact counter.
		/// </summary>
		internal void IncAdContact(){
			adContactCount ++;
		}

		/// <summary>
		/// Gets the number of ad contacts.
		/// </summary>
		/// <returns>
		/// The number of ad contacts.
		/// </returns>
		internal int GetNumOfAdContact(){
			return adContactCount;
		}

		/// <summary>
		/// Increase current and total exposure. Intended for performance monitoring only.
		/// </summary>
		internal void AddExposure(){
			currentExposures++;
			totalExposures++;
		}

		/// <summary>
		/// Update the total ad content view/exposure time
		/// </summary>
		/// <param name='deltaTime'>
		/// The view time which should be added to current and total view time.
		/// </param>
		internal void UpdateViewTime(float deltaTime){
			totalViewTime += deltaTime;
			currentViewTime += deltaTime;
		}

		/// <summary>
		/// Clears the current exposures and view time. To be called after cooloff start.
		/// </summary>
		internal void ClearCurrentExposures(){
			currentExposures = 0;
			currentViewTime = 0;
		}

		/// <summary>
		/// Compute the average time in milliseconds an advertisement was viewed.
		/// Intended for performance monitoring only.
		/// </summary>
		internal float GetAvarageExposureTime(){
			return GetTotalViewTime () / totalExposures;
		}

		/// <summary>
		/// Gets the total view time. Intended for performance monitoring only. (in ms)
		/// </summary>
		/// <returns>
		/// The total view time.
		/// </returns>
		internal float GetTotalViewTime(){
			return totalViewTime;
		}

		/// <summary>
		/// Gets the current view time.
		/// </summary>
		/// <returns>
		/// The current view time. (in ms)
		/// </returns>
		internal float GetCurrentViewTime(){
			return currentViewTime;
		}

		internal int GetCurrentExposures(){
			return currentExposures;
		}

		internal int GetTotalExposures(){
			return totalExposures;
		}

		internal void AddAdSpace(AdSpace adSpace){
			//only add if not exits
			if(!adSpaces.Contains(adSpace)){
				adSpaces.Add(adSpace);
			}
		}

		internal void RemoveAdSpace(AdSpace adSpace){
			if(adSpaces.Contains(adSpace)){
				adSpaces.Remove(adSpace);
			}
		}

		internal int GetAdSpaceCount(){
			return adSpaces.Count;
		}

		internal List<AdSpace> GetAdSpaces(){
			return adSpaces;
		}

		/// <summary>
		/// Holds the content data.
		/// </summary>
		internal byte[] content = null;

		/// <summary>
		/// Gets or sets the content data.
		/// </summary>
		internal byte[] Content {
			get {
				lock (this) {
					return content;
				}
			}
			set {
				lock (this) {
					content = value;
				}
			}
		}

		internal IContentDecoder decoder = null;
        internal AssetBundleCreateRequest assetBundleCreateRequest = null;

        internal Texture texture;
		internal int width = 0;
		internal int height = 0;
		internal TextureFormat textureFormat = TextureFormat.DXT1;

		internal AdContentType type = AdContentType.UNKOWN;

		#endregion

		internal enum AdContentFileStatus {
			UNKOWN,
			DONE,
			ERROR,
		}

		/// <summary>
		/// The file stream. Holds the videos and audio files.
		/// </summary>
		private FileStream fStream = null;

		/// <summary>
		/// The FileStream is finale to pass to the AdFormat or AdspaceListener.
		/// </summary>
		/// <value>
		/// A <see cref="FileStream"/>.
		/// </value>
		internal FileStream FileStream {
			get {	
				lock (this) {
					return fileStatus == AdContentFileStatus.DONE ? fStream : null;
				}
			}
		}

		/// <summary>
		/// Gets the file status of the downloaded video/audio file.
		/// </summary>
		/// <value>
		/// The AdContentFileStatus.
		/// </value>
		internal AdContentFileStatus GetFileState {
			get {
				lock (this) {
					return fileStatus;	
				}
			}
		}
		/// <summary>
		/// The the path and filename of the temporary video/audio file.
		/// </summary>
		internal string filepath = "";

		/// <summary>
		/// Gets the path and filename of the temporary video/audio file
		/// </summary>
		/// <value>
		/// The get file path.
		/// </value>
		internal string GetFilePath {
			get {
				lock (this) {
					return filepath;
				}
			}
		}

		internal string url = "";

		internal string GetUrl {
			get{
				return url;
			}

		}

		/// <summary>
		/// Holds all ad spaces objects which are linked to this ad content object.
		/// </summary>
		private List<AdSpace> adSpaces = new List<AdSpace>();

		/// <summary>
		/// Holds all requests which are waiting for this content.
		/// </summary>
		private List<RequestCallback> callbacks = new List<RequestCallback>();

		private AdContentFileStatus fileStatus = AdContentFileStatus.UNKOWN;
		private int numOfDownloadErrors = 0;

		private bool isDummy = false;

		internal bool IsDummy {
			get {
				return isDummy;
			}
			set {
				isDummy = value;
			}
		}

		/// <summary>
		/// Indicates if the ad from this AdContent object is currently visible.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the ad from this AdContent object is currently visible; otherwise, <c>false</c>.
		/// </returns>
		internal bool IsVisible ()
		{
			for (int count = 0; count < adSpaces.Count; count++) {
				if (adSpaces [count].IsVisible ())
					return true;
			}
			return false;
		}

		internal enum AdContentState {
			UNKOWN,
			/// <summary>
			/// No content downloaded yet.
			/// </summary>
			IDLE,
			/// <summary>
			/// Currently downloading the content.
			/// </summary>
			BUSY,
			/// <summary>
			/// Content downloaded and ready to be converted to texture (IMAGE only).
			/// </summary>
			FINISHED,
			/// <summary>
			/// Content available like image texture or video texture (depending on content type).
			/// </summary>
			HAS_CONTENT,
			/// <summary>
			/// Either content validation failed or content conversion failed.
			/// </summary>
			ERROR,
			/// <summary>
			/// The content download failed.
			/// </summary>
			DOWNLOAD_ERROR,
		};

		/// <summary>
		/// Gets or sets the internal <see cref="AdContent"/> state.
		/// </summary>
		/// <value>
		/// An <see cref="AdContentState"/>, e.g. FINISHED, BUSY, ERROR,...
		/// </value>
		internal AdContentState State {
			get {
				lock (this) {
					return state;
				}
			}
			set {
				lock (this) {
					state = value;
				}
			}
		}

		private AdContentState state = AdContentState.IDLE;

		#region exposure related vars

		private int currentExposures = 0;	//holds all ad contents with an active exposure time

		private int totalExposures = 0;		//holds the number of ad displays
		private float totalViewTime = 0;	//the total amount of exposure in ms

		private float currentViewTime = 0;	//the amount of exposure in ms

		private int adContactCount = 0;                         //the number of ad views

		#region tracking related vars
		internal bool isTracking = false;						//after store this set true
		internal AdSpace trackingAdSpace = null;				//after store this set to adSpace
		#endregion

		#endregion

		#region static constructors

		/// <summary>
		/// Creates an ad content instance.
		/// </summary>
		/// <param name='url'>
		/// The URL of the ad content.
		/// </param>
		/// <param name='bannerID'>
		/// The banner id of the ad content.
		/// </param>
		/// <param name='adContentCategory'>
		/// The ad content category.
		/// </param>
		/// <param name='adFormat'>
		/// The ad content format.
		/// </param>
		/// <param name='textureFormat'>
		/// The stexture format of the ad content.
		/// </param>
		/// <param name='width'>
		/// The width of the ad space.
		/// </param>
		/// <param name='height'>
		/// The height of the ad space.
		/// </param>
		/// <param name='callback'>
		/// The callback to call if ad space should be requested later, but ad content is currently inactive/busy.
		/// </param>
		internal AdContent(string url, int bannerID, AdSpaceCategory adContentCategory, AdFormat adFormat, TextureFormat textureFormat,
		                                             int width, int height,
		                                             RequestCallback callback)
		{
			isDummy = url.StartsWith("dummy");
			this.url = url;
			this.bannerID = bannerID;

			this.width = width;
			this.height = height;

			this.adFormat = adFormat;
			this.textureFormat = textureFormat;

			this.adSpaceCategory = adContentCategory;

			callbacks.Add(callback);
		}

		#endregion

		#region IDisposable implementation

		private AdSpaceCategory adSpaceCategory ;
		private AdFormat adFormat = SolveTo.AdFormat.FORMAT_UNKNOWN;
		private int bannerID = 0;
		internal int BannerID {
			get {
				return bannerID;
			}
			set {
				bannerID = value;
			}
		}
		internal AdSpaceCategory AdSpaceCategory {
			get {
				return adSpaceCategory;
			}
			set {
				adSpaceCategory = value;
			}
		}
		internal AdFormat AdFormat {
			get {
				return adFormat;
			}
			set {
				adFormat = value;
			}
		}

		#region textur scaling

		private Vector2 textureScale = Vector2.one;
		internal Vector2 TextureScale {
			get {
				return textureScale;
			}
		}

		#endregion

		#endregion

		public void Dispose ()
		{
			lock (this) {
				if (fStream != null) {
					fStream.Close ();
					if (!Application.isWebPlayer)
					{
						File.Delete (filepath);
					}
				}
				fileStatus = AdContentFileStatus.UNKOWN;
				state = AdContentState.IDLE;
				content = null;
			}

			url = adSpaceCategory == AdSpaceCategory.AD_VISIBILITY ? url : "";
			filepath = "";
			content = null;
			decoder = null;
            assetBundleCreateRequest = null;
			texture = null;
			width = 0;
			height = 0;
			textureFormat = TextureFormat.DXT1;
			type = AdContentType.UNKOWN;
			adSpaceCategory = adSpaceCategory == AdSpaceCategory.AD_VISIBILITY ? adSpaceCategory : 0;
			fStream = null;
			adSpaces.Clear ();
			callbacks.Clear ();
			fileStatus = AdContentFileStatus.UNKOWN;
			numOfDownloadErrors = 0;
			state = AdContentState.UNKOWN;
			textureScale = Vector2.one;
			if (adSpaceCategory != AdSpaceCategory.AD_VISIBILITY) {
				currentExposures = 0;
				totalExposures = 0;
				totalViewTime = 0;
				currentViewTime = 0;
				adContactCount = 0;
			}
			isTracking = false;
			trackingAdSpace = null;
			isDummy = false;
			lastUpdateTime = 0;
			frameDelay = -1;
		}

		public static bool operator== (AdContent a1, AdContent a2)
		{
			if (object.ReferenceEquals (a1, a2))
				return true;
			
			if ((object)a1 == null || (object)a2 == null)
				return false;

			return (a1.url == a2.url);
		}

		public static bool operator!= (AdContent a1, AdContent a2)
		{
			return !(a1 == a2);
		}

		public override bool Equals (object obj)
		{
			return this == (obj as AdContent);
		}
		
		public override int GetHashCode ()
		{
			return url.GetHashCode ();
		}

        internal enum AdContentType {
            UNKOWN,
            PNG,
            JPG,
            GIF,
			ASSETBUNDLE_MOVIETEXTURE,
			OGG
        }

		float lastUpdateTime = 0;
		int frameDelay = -1;

        internal void StartDownload() {
            Utils.Logger.Log("Start downloading AdContent...", AdManager.VerboseMode.VERBOSE_LEVEL_3);

            if (!isDummy) {
                State = AdContentState.BUSY;

				if(url.EndsWith(".ogg"))
				{
					//we need the file path if the content is an audio file
					type = AdContentType.OGG;
					string fileName = Path.GetFileName(url);
					string tempPath = Utils.Utility.GetTempPath();
					if (tempPath != "") {
						filepath = tempPath + fileName;
						//delete file if exists
						if (File.Exists(filepath))
						{
							try
							{
								File.Delete(filepath);
							}
							catch
							{
								//ignore IO errors
							}
						}
						//execute download with temp file path as last parameter
						Download.Create (url, Download.Method.GET, DownloadCallback, null, null, filepath).Start ();
					} else State = AdContentState.ERROR;
				}else{
					Download.Create (url, Download.Method.GET, DownloadCallback, null, null, null).Start ();
				}
				
            } else {
                State = AdContentState.HAS_CONTENT;
            }
        }

		/// <summary>
		/// Adds a callback which has to be called after the content has been downloaded.
		/// </summary>
		/// <param name='callback'>
		/// The RequestCallback which will be called after the content has been downloaded.
		/// </param>
		internal void AddCallback(RequestCallback callback){
			
			callbacks.Add(callback);
			
		}

        internal void Update() {
			AdContentState curState = State;
            if (curState == AdContentState.IDLE) {

                StartDownload();

			} else if (curState == AdContentState.DOWNLOAD_ERROR) {

				//retry content download
				if(numOfDownloadErrors < Config.maxSendingAttempts){
					StartDownload();
				}else{
					State = AdContentState.ERROR;
				}

    		} else if (curState == AdContentState.FINISHED) {

				if(url.EndsWith(".unity3d")){
					if(assetBundleCreateRequest == null){
                        type = AdContentType.ASSETBUNDLE_MOVIETEXTURE;
                        assetBundleCreateRequest = AssetBundle.CreateFromMemory(Content);
                    }else if(assetBundleCreateRequest.isDone){
                        AssetBundle assetBundle = assetBundleCreateRequest.assetBundle;
                        texture = (Texture)assetBundle.mainAsset;
                        assetBundle.Unload(false);
                        State = AdContentState.HAS_CONTENT;
                        Content = null;
                    }
				}else if(url.EndsWith(".ogg")){

					fStream = new FileStream(filepath, FileMode.Open);
					
					fileStatus = (fStream.Length > 0) ? 
					             AdContentFileStatus.DONE : 
					             AdContentFileStatus.ERROR;

					if(fileStatus == AdContentFileStatus.DONE){
						state = AdContentState.HAS_CONTENT;
					}else{
						state = AdContentState.ERROR;
					}

					//no need to keep the .ogg file content in memory
					content = null;
				}else{
					CreateTexture ();
				}

			} else if (curState == AdContentState.HAS_CONTENT || curState == AdContentState.ERROR) {
				//creation finished, successful or not
				if (callbacks.Count > 0) {
					for (int i = 0; i < callbacks.Count; i++)
						callbacks [i].callback.Invoke (this);
					callbacks.Clear ();
				}

                //update animated textures
                if(this.IsVisible() && frameDelay >= 0 && Time.time >= lastUpdateTime + frameDelay/1000f) {
                    //update
                    frameDelay = decoder.DecodeToTexture(texture as Texture2D);
                    lastUpdateTime = Time.time;
                }
			}
		
		}
		
		private void DownloadCallback (Download download)
		{
			HttpResponse httpResponse = download.Response;
			
			if (!download.HasError && (httpResponse != null) && (httpResponse.ResponseCode == 200))
			{
				decoder = DecoderFactory.CreateDecoder(httpResponse.Entity.ContentType, out type);
				string adSpaceName;
				if(decoder != null) {//unity supported format
					//save decoded content to member variable
					Content = httpResponse.Entity.Content;

					//We use our own decoder for PNGs and GIFs, cause the server creates indexed 
					//images to reduce the byte size and Unity will fail to decode them correctly.
					if (decoder.Initialize (new MemoryStream (content))) {
                        //assert that the creative dimension matches with the adspace dimension
						if(decoder.Width != width || decoder.Height != height) {
							adSpaceName = "";
							if(callbacks.Count > 0) adSpaceName = callbacks[0].adSpace.Name;
							Utils.ErrorHandler.SendToServer(Utils.ErrorHandler.ErrorCodes.CLIENT_UNSUPPORTED_ADCONTENT, "Wrong dimensions " + decoder.Width + "x" + decoder.Height + ". Expected "+width+"x"+height+" (source: " + download.Url + ")", adSpaceName);
							State = AdContentState.ERROR;
						}else State = AdContentState.FINISHED;
					}else{
						State = AdContentState.ERROR;
						adSpaceName = "";
						if(callbacks.Count > 0) adSpaceName = callbacks[0].adSpace.Name;
						Utils.ErrorHandler.SendToServer(Utils.ErrorHandler.ErrorCodes.CLIENT_UNSUPPORTED_ADCONTENT, "Failed to decode '" + download.Url + "'(" + decoder.ErrorMessage + ")", adSpaceName);
					}
				}else if(type == AdContentType.OGG){
					//no decoding for ogg needed
					State = AdContentState.FINISHED;
				}else{
					State = AdContentState.ERROR;
					adSpaceName = "";
					if(callbacks.Count > 0) adSpaceName = callbacks[0].adSpace.Name;
					Utils.ErrorHandler.SendToServer(Utils.ErrorHandler.ErrorCodes.CLIENT_UNSUPPORTED_ADCONTENT, "No decoder for '" + download.Url + "'", adSpaceName);
				}
			}else{
				State = AdContentState.DOWNLOAD_ERROR;
				numOfDownloadErrors++;
			}			
		}
		
		//clears the content data
		internal void ClearContent()
		{
			content = null;
		}

		#region performance monitioring

		internal string GetPerformanceText(){

			string performText = "";
			performText += "Name: " + Path.GetFileName(url) + "\n";
			performText += "\tAdContacts: " + adContactCount + "\n";
			performText += "\tCurrent Exposures: " + currentExposures + "\n";
			performText += "\tTotal Exposures: " + totalExposures + "\n";
			performText += "\tAvarage Exposure Time: " + System.Math.Round((totalViewTime/totalExposures), 2) + "\n";
			performText += "\tCurrent View Time: " + currentViewTime + "\n";
			performText += "\tTotal View Time: " + totalViewTime + "\n";

			return performText;
		}

		#endregion

		private bool CreateTexture ()
		{
            //create texture with proper width and height
            int newWidth = Utils.Utility.LargerPOT(width);
            int newHeight = Utils.Utility.LargerPOT(height);

            //textures of small dimensions have nearly no visual distortionh when compressed, but save quite a lot of VRAM
            bool compressTexture = true;

			Texture2D newTexture = new Texture2D(newWidth, newHeight, textureFormat, false);
			frameDelay = decoder.DecodeToTexture(newTexture);
			lastUpdateTime = Time.time;

            newTexture.Apply();
            if(frameDelay < 0) newTexture.Compress(compressTexture);
			texture = newTexture;

			textureScale = new Vector2((float)width/newWidth, (float)height/newHeight);

			State = AdContentState.HAS_CONTENT;
			return State == AdContentState.HAS_CONTENT;
		}
		#endregion
	}
}
