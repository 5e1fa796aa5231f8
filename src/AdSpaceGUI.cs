/*
 * Shows an ad as a flat GUI texture whose position comes from the game object's transform x/y,
 * scaled by the screen size, plus a pixel inset. The download callback swaps in the received
 * texture. OnGUI draws it, or the default texture when there is no ad content. Each Update clips
 * the ad's screen rectangle against the screen and turns the visible area into the two percentages
 * that IsTrackable compares with the configured minimums. Update also refreshes the debug outline
 * that DrawDebug renders and opens the landing page when a left click lands inside the ad.
 * GetPerformanceText reports these figures while debugging.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SolveTo.Utils;
using SolveTo.Geometry2D;
using Rect = UnityEngine.Rect;

namespace SolveTo
{
	public sealed class AdSpaceGUI : AdSpace
	{
		/// <summary>
		/// Offset in pixels added to the transform-derived position; both rectangle methods apply
		/// it, with y flipped for GUI coordinates.
		/// </summary>
		public Vector2 PixelInset{
			get{
				return pixelInset;
			}
			set{
				pixelInset = value;
			}
		}

		/// <summary>
		/// Points filled by the clip polygon's DrawDebug and drawn by DrawDebug here; the list is
		/// replaced only while debugging is on and the visible area is above zero, so it otherwise
		/// keeps its last contents.
		/// </summary>
		private List<Vector2> debugOutline = new List<Vector2 >();
        /// <summary>
        /// Fraction of the ad's own rectangle that lies on screen, 0 to 1, recomputed in Update.
        /// </summary>
        private float currentAreaPercentage = 0f;
        private Polygon clipPolygon = null;
		private Texture2D texture = null;
		/// <summary>
		/// Keeps the texture passed to the constructor; downloads replace only texture, so this
		/// stays as the fallback for drawing and sizing when there is no ad content.
		/// </summary>
		private Texture2D defaultTexture = null;
		private Vector2 pixelInset = Vector2.zero;

		public AdSpaceGUI( string name, int adSpaceID, GameObject gameObject, bool debugging, bool initialize, Texture2D texture, Vector2 pixelInset, bool updateAd) :
						base( name, adSpaceID, gameObject, debugging, initialize, updateAd)
		{
			try{
				// Both fields start as the same texture; OnFinshAdContentDownload later overwrites
				// only texture.
				defaultTexture = this.texture = texture;
				this.pixelInset = pixelInset;
				visible = true;
				adSpaceType = IAdSpace.AdSpaceType.GUITEXTURE;
			}catch( Exception e ){
				// Any exception here removes the half-built space from the manager before the
				// error is logged.
				AdManager.UnRegister( this );
				Utils.Logger.LogError("Constructor error (" + this.name +  "): " + e.Message);
			}
		}

		internal override void Awake(){
			base.Awake ();
		}

		//AdSpace callbacks
		internal override void OnFinshAdContentDownload ( AdContent adContent, AudioSource audio, bool ogg)
		{
			if( null != adContent ){
				// The "as" cast yields null for a texture that is not a Texture2D, and OnGUI then
				// draws nothing until another texture arrives.
				if( null != adContent.texture )
					texture = adContent.texture as Texture2D ;

				this.adContent = adContent;
			}
		}

		/// <summary>
		/// Draws the outline once per pass of the shared debug material, green when IsTrackable
		/// passes and red otherwise, in pixel coordinates with the origin at bottom-left.
		/// </summary>
		internal override void DrawDebug(){
			if( visible && null != AdSpace.debugMaterial ){
				//Debug drawing
				for (int i = 0; i < AdSpace.debugMaterial.passCount; i++)
				{
					AdSpace.debugMaterial.SetPass(i);
					GL.PushMatrix ();
					GL.LoadPixelMatrix ();
					// With GL.LINES each consecutive pair of outline points becomes one segment.
					GL.Begin(GL.LINES);
					GL.Color( IsTrackable( ) ? Color.green : Color.red );
					Vector3 v;
					foreach (Vector2 p in debugOutline){
						v = p;
						GL.Vertex(v);
					}
					GL.End();
					GL.PopMatrix();
				}
			}
		}

		/// <summary>
		/// Nothing is rendered here; the ad is drawn from OnGUI.
		/// </summary>
		public override void OnRenderObject(){
		}

		public override void OnGUI(){
			if( null != texture ){

				Rect rect = GetGUIScreenRect( );
				Vector2 contentSize =GetContentSize( );
				Rect texCoords = new Rect(0, 0, 1, 1);

                // With content, only the sub-rectangle of the texture the content occupies is
                // sampled; otherwise the whole default texture is stretched over the rectangle.
                if (HasAdContent())
                {

                    // For example, 320x50 content inside a 512x64 texture gives texture
                    // coordinates of width 0.625 and height 0.78125.
                    texCoords.width = contentSize.x / texture.width;
                    texCoords.height = contentSize.y / texture.height;
                    GUI.DrawTextureWithTexCoords(rect, texture, texCoords);
                }
                else if (null != defaultTexture)
                    GUI.DrawTextureWithTexCoords(rect, defaultTexture, texCoords);

			}
		}

		/// <summary>
		/// Size in pixels from the ad content when present, else from the default texture, else
		/// zero, which gives an empty rectangle.
		/// </summary>
		public Vector2 GetContentSize( ){
			Vector2 size = Vector2.zero;
            if (HasAdContent())
            {
                size.x = AdContent.width;
                size.y = AdContent.height;
            }else if (null != defaultTexture)
            {
                size.x = defaultTexture.width;
                size.y = defaultTexture.height;
            }

			return size;
		}
		                       
		/// <summary>
		/// Unity GUI rectangles start at the top-left, so y is flipped. With screen height 600,
		/// position y 0.1, inset y 10 and height 50, the top edge is 0.9*600-10-50 = 480, the same
		/// area GetScreenRect places at 70..120 from the bottom.
		/// </summary>
		public Rect GetGUIScreenRect(){
			Vector2 size  = GetContentSize ();

            // Interstitial content is pinned to the origin at its content size, ignoring transform
            // and inset.
            if (AdContent != null && AdContent.AdFormat == AdFormat.INTERSTITIAL)
                return new Rect(0.0f, 0.0f, size.x, size.y);

            return new Rect (gameObject.transform.position.x * Screen.width + pixelInset.x,
				(1-gameObject.transform.position.y) * Screen.height - pixelInset.y - size.y,
				size.x, 
				size.y);
		}
           
		/// <summary>
		/// Bottom-left origin rectangle, matching Input.mousePosition and the polygon clipping in
		/// Update.
		/// </summary>
		public Rect GetScreenRect(){
			Vector2 size  = GetContentSize ();

            if (AdContent != null && AdContent.AdFormat == AdFormat.INTERSTITIAL)
                return new Rect(0.0f, 0.0f, size.x, size.y);

            return new Rect (gameObject.transform.position.x * Screen.width + pixelInset.x,
				gameObject.transform.position.y * Screen.height + pixelInset.y,
				size.x, 
				size.y);
		}
           
        /// <summary>
        /// Clips a full-screen quad against the ad's rectangle, so the result is the on-screen part
        /// of the ad; it returns null under the same condition in which Update skips its work.
        /// </summary>
        private Polygon CalcDebugPolygon(Rect r)
        {
            if ( HasAdContent() || ForceTracking )
            {
                Vector2[] vertices = new Vector2[4] {   new Vector2(0, 0),
                                                        new Vector2(Screen.width, 0),
                                                        new Vector2(Screen.width, Screen.height),
                                                        new Vector2(0, Screen.height)   };

                SolveTo.Geometry2D.Rect r2d = new SolveTo.Geometry2D.Rect(new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax));
                Polygon scr = new Polygon(vertices);
                return scr.Clip(r2d);
            }
            else
                return null;
        }

        // Update is called once per frame
        public override void Update(float time){
			base.Update( time );
            // Area and click handling run only with content or forced tracking; otherwise the
            // previous percentages stay as they were.
            if( HasAdContent() || ForceTracking){

                Rect sRect = GetScreenRect();

                clipPolygon = CalcDebugPolygon(sRect);

                currentArea = clipPolygon.GetArea();
                // For example, a 200x100 rectangle with half of it off screen has a clipped area
                // of 10000, giving 0.5 here.
                currentAreaPercentage = currentArea / (sRect.width * sRect.height);

                //Calculate percentage of screen
                float scrSpace = Screen.width * Screen.height;
                currentScreenSizePercentage = currentArea / scrSpace;

                //Data for debug drawing
                bool objActive = (null != gameObject && gameObject.activeSelf );
                // The space counts as active only when its object is active and carries an enabled
                // AdSpaceComponent; IsTrackable and GetPerformanceText repeat this test.
                if (objActive)
                {
                    AdSpaceComponent asc = gameObject.GetComponent<AdSpaceComponent>();
                    objActive = (asc != null && asc.enabled);
                }

                if( AdManager.debugging && debugging && objActive )
                {

                    // A fully off-screen ad leaves the previous outline in place.
                    if ( currentAreaPercentage > 0f){
                        debugOutline.Clear();
                        clipPolygon.DrawDebug(ref debugOutline);
                    }
                }

                if (Input.GetMouseButtonDown(0))
                {
                    if (CanOpenLandingPage())
                    {
                        // The click test uses the bottom-left rectangle because mouse positions
                        // share that origin.
                        if (GetScreenRect().Contains(Input.mousePosition))
                        {
                            OpenLandingPage();
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Fails first on the base checks, cool-off or an existing ad contact; otherwise both area
        /// percentages from the last Update must reach their configured minimums while the
        /// component is active.
        /// </summary>
        internal override bool IsTrackable(bool checkVideo = true)
        {
            if (!base.IsTrackable() || IsCoolOff() || HasAdContact() )
                return false;

            bool activeObj = (null != gameObject && gameObject.activeSelf);
            if (activeObj)
            {
                AdSpaceComponent asc = gameObject.GetComponent<AdSpaceComponent>();
                activeObj = (asc != null && asc.enabled);
            }

            bool areaCovered = (currentAreaPercentage >= Config.minAreaPercentage && currentScreenSizePercentage >= Config.minScreenPercentage && activeObj);
            bool videoCovered = !checkVideo || true;

            return areaCovered && videoCovered;
        }

		/// <summary>
		/// Builds a multi-line, tab-indented status report from counters kept by the base class.
		/// </summary>
		public override string GetPerformanceText(){
			
			bool objActive = (null != gameObject && gameObject.activeSelf );
			if (objActive) {
				AdSpaceComponent asc = gameObject.GetComponent<AdSpaceComponent> ();
				objActive = (asc != null && asc.enabled);
			}

			// Returns the empty string unless debugging is on, the component is active, the
			// manager is logged in and the state machine is in the tracking state.
			if ( !debugging || !objActive || !AdManager.IsLogin() || stateMachine.GetCurrentState() != trackingState)
				return "";

			String text = "";
			text += "Name: " + Name + "\n";

			//AdContentCategory
			text += "\tAdContentCategory: " + (AdContent == null ? "No Content" :  AdContent.AdSpaceCategory == AdSpaceCategory.AD_VISIBILITY ? "AdVisibilities" : AdContent.AdSpaceCategory == AdSpaceCategory.AD_CLICKS ? "AdClicks" :AdContent.AdSpaceCategory == AdSpaceCategory.AD_ACTIONS ? "AdActions" : "Unknown") + "\n";

			//Contacts
			text += ("\tAdContacts: " + adContactCounter  + "\n");

			//Viewtime
			text += "\tTotal View Time: " + totalViewTime + "\n";
			text += "\tCurrent View Time: " + currentViewTime + "\n";
			// Remaining cool-off is the period minus the time elapsed since cool-off started,
			// shown as 0 outside cool-off.
			text += "\tCool Off Time: " + ( IsCoolOff() ? (Config.coolOffPeriod - (currentTime - startCoolOffTime)) : 0) + "\n";

			//Exposures
			text += "\tTotal Exposures: " + exposures + "\n";
			text += "\tAvarage Exposure Time: " + Math.Round(totalViewTime / exposures, 2) + "\n";

			text += "\tScreenSpace Area: "+ Math.Round(currentScreenSizePercentage * 100f , 2) +"%\n";
			text += "\tAdSpace Area: "+ Math.Round(currentAreaPercentage * 100f, 2) +"%\n";

			return text;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Request payload for this space, carrying its ID and instance ID with fixed type and
		/// location values.
		/// </summary>
		internal override AdContentRequest GetAdContentRequestData()
		{
			return new AdContentRequest
			{
				adspaceid = AdSpaceID,
				type = 2,
				instanceId = adSpaceInstanceID,
				location = 0
			};
		}
	}
}
