using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalneVel
{
    /// <summary>
    /// Screen-space ad space drawn with the immediate-mode GUI. The object's transform position is
    /// read as a 0..1 viewport position, plus a pixel inset. Banner formats are rejected.
    /// </summary>
    public sealed class AdSpaceGUI : AdSpace
    {
        private List<Vector2> _visibleCornerPoints = new List<Vector2>();
        private float _coveragePercent = 0.0f;

        private Polygon _visibleArea = null;

        private Texture2D _guiAsset = null;
        private Vector2 _pixelInset = Vector2.zero;
        private bool _checkClicking = true;

        /// <summary>
        /// The AdSpaceGUI constructor.
        /// </summary>
        /// <param name="name">The AdSpace name.</param>
        /// <param name="gameObject">Reference to the AdSpace game object in the scene or prefab.</param>
        /// <param name="clickable">Enables ad space clicking behavior when true.</param>
        /// <param name="debugging">Screen debugging is enabled when true.</param>
        /// <param name="groupId">The AdSpace group identifier.</param>
        /// <param name="initialize">Flag requests AdSpace initialization when true.</param>
        /// <param name="adSpaceFormat">The AdSpace ad format.</param>
        /// <param name="allowAlphaTexture">Flag requests application for the ad content which has transparent pixels when true.</param>
        /// <param name="restartOnCampaignLimitsReached">Flag prevents AdSpace from displaying house adds when true.</param>
        /// <param name="adSpaceEnvironment">Environment to which AdSpace is assigned too.</param>
        /// <param name="texture">GUI asset that gets replaced by ad content when it is applied.</param>
        /// <param name="pixelInset">Pixel offset of the ad space corner.</param>
        /// <param name="checkClicking">Flag requests to check touch/mouse pressed when true.</param>
        public AdSpaceGUI(  string name,
                            GameObject gameObject,
                            bool clickable,
                            bool debugging,
                            uint groupId,
                            bool initialize,
                            AdFormat adSpaceFormat,
                            bool allowAlphaTexture,
                            bool restartOnCampaignLimitsReached,
                            bool checkClicking,
                            AdEnvironment adSpaceEnvironment,
                            Texture2D texture,
                            Vector2 pixelInset)
            : base(    name,
                  gameObject,
                  clickable,
                  debugging,
                  groupId,
                  initialize,
                  adSpaceFormat,
                  allowAlphaTexture,
                  restartOnCampaignLimitsReached,
                  adSpaceEnvironment)
        {
            try
            {
                // do not allow for banner ads
                if (adSpaceFormat == AdFormat.BANNER_480x120 || adSpaceFormat == AdFormat.BANNER_320x160)
                    throw (new Exception(StringTable.Get(-660584999) + adSpaceFormat.ToString() + StringTable.Get(-660583380)));


                // setup initial params
                _guiAsset = texture;
                _pixelInset = pixelInset;
                // Always counted as on screen. Visibility comes only from the rect area computed
                // in the update.
                VisibleOnScreen = true;
                _checkClicking = checkClicking;

                SpaceKind = AdSpaceType.GUITEXTURE;

            }
            catch (Exception e)
            {
                AdManager.UnregisterAdSpace(this);
                // delete ad space
                Logger.LogError(StringTable.Get(-660583735) + SpaceName + StringTable.Get(-660583697) + e.Message);
            }
        }

        /// <summary>
        /// Gets or sets pixel inset/offset top left ad space corner.
        /// </summary>
        public Vector2 PixelInset
        {
            get { return _pixelInset; }
            set { _pixelInset = value; }
        }

        /// <summary>
        /// Gets or sets performing click action when true.
        /// </summary>
        public bool CheckClicking
        {
            get { return _checkClicking; }
            set { _checkClicking = value; }
        }

        internal override void ValidateFormat()
        {
            // throw back exception in awake internal
            if (FormatSetting == AdFormat.BANNER_480x120 || FormatSetting == AdFormat.BANNER_320x160)
                throw (new Exception(StringTable.Get(-660584999) + FormatSetting.ToString() + StringTable.Get(-660583380)));

            // call base class method
            base.ValidateFormat();

        }

        /// <summary>
        /// Applies the ad content texture to the gui asset.
        /// </summary>
        /// <param name="adSpaceContentData"></param>
        internal override void ApplyContent(AdContent adSpaceContentData, AudioSource audio, bool HasVideoContent)
        {
            if(adSpaceContentData != null)
            {
                // Content without a Texture2D keeps the previous asset but still becomes the
                // current content.
                if (adSpaceContentData.Texture is Texture2D)
                  _guiAsset = (Texture2D)adSpaceContentData.Texture;

                CurrentContent = adSpaceContentData;
            }
        }

        /// <summary>
        /// Used only for debugging.
        /// </summary>
        internal override void DrawDebugInfo()
        {
            // render ad space bounds and frustum bounds
            if (VisibleOnScreen && AdSpace.DebugMaterial != null)
            {
                for (var jj = 0; jj < AdSpace.DebugMaterial.passCount; ++jj)
                {
                    // set previously defined material
                    AdSpace.DebugMaterial.SetPass(jj);

                    // render bounds in GUI coordinate system in 2D
                    GL.PushMatrix();
                    // With no arguments, the pixel matrix spans the full screen.
                    GL.LoadPixelMatrix();

                    // ini new rendering type
                    GL.Begin(GL.LINES);

                    GL.Color(CanShowContent(true) ? Color.green : Color.red);

                    foreach (Vector2 v in _visibleCornerPoints)
                    {
                        Vector3 v3 = v;
                        GL.Vertex(v3);
                    }

                    GL.End();

                    GL.PopMatrix();



                }
            }
        }

        internal override void ReleaseResources()
        {
            // currently do nothing
        }

        internal override void OnPhaseLoaded()
        {
            if (_guiAsset != null)
            {
                Rect r = GetGUIScreenRect();
                Vector2 size = GetFormatSize();

                // use default values
                Rect texRect = new Rect(0f, 0f, 1f, 1f);

                // modify only when ad space as content
                if (HasAdContent())
                {

                    // The content fills only its format size within a larger texture. Example: a
                    // 300×250 ad in a 512×256 texture gives 0.586 × 0.977.
                    texRect.width = size.x / _guiAsset.width;
                    texRect.height = size.y / _guiAsset.height;

                }

                UnityEngine.GUI.DrawTextureWithTexCoords(r, _guiAsset, texRect);
            }
        }

        /// <summary>
        /// Gets the ui coordinate system bounds.
        /// </summary>
        /// <returns></returns>
        public Rect GetGUIScreenRect()
        {
            Vector2 viewportSize = this.GetFormatSize();

            // GUI y runs top-down, so y is flipped and the rect height subtracted. That puts the
            // inset at the rect's top-left.
            Rect r = new Rect(SpaceObject.transform.position.x * Screen.width + _pixelInset.x, (1.0f - SpaceObject.transform.position.y) * Screen.height - _pixelInset.y - viewportSize.y, viewportSize.x, viewportSize.y);

            return r;
        }

        /// <summary>
        /// Gets the screen/window coordinate system bounds.
        /// </summary>
        /// <returns></returns>
        public Rect GetScreenRect()
        {
            Vector2 viewportSize = this.GetFormatSize();

            // Bottom-up screen coordinates, matching Input.mousePosition, used for area and click
            // tests.
            Rect r = new Rect(SpaceObject.transform.position.x * Screen.width + _pixelInset.x, (SpaceObject.transform.position.y) * Screen.height + _pixelInset.y, viewportSize.x, viewportSize.y);
            return r;
        }

        private Polygon GetAdSpaceGUIBounds(Rect r)
        {
            // cache ad space visisibility and bounds data
            if (HasAdContent() || IsForced())
            {
                // screen space corner
                Vector2[] modelSpacePoints = 
                    { 
                        new Vector2(0, 0),
                        new Vector2(Screen.width, 0),
                        new Vector2(Screen.width, Screen.height),
                        new Vector2(0, Screen.height)
                    };

                // ad space rect bounds
                Bounds2D uvSpaceAx = new Bounds2D(new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax));

                Polygon modelSpacePolygon = new Polygon(modelSpacePoints);
                return modelSpacePolygon.Clip(uvSpaceAx);
            }

            // Null without content or forcing. The update only calls this under the same
            // condition.
            return null;
        }

        internal override void UpdateStateMachine(float time)
        {
            base.UpdateStateMachine(time);

            // proceed only when we have content
            if (HasAdContent() || IsForced())
            {
                // get screen rect
                Rect r = GetScreenRect();

                _visibleArea = GetAdSpaceGUIBounds(r);

                // calculate viewport bounds and cache them
                VisibleArea = _visibleArea.Area();          // visible area
                // Share of the ad's own rect that is on screen. A zero-size format gives division
                // by zero.
                _coveragePercent = VisibleArea / (r.width * r.height);
                float mxArea = Screen.width * Screen.height;              // full screen
                // Share of the whole screen. Example: a 300×250 rect fully visible on 1920×1080 is
                // about 0.036.
                ScreenPercentage = VisibleArea / mxArea;

                // parent Object and script
                bool displyInfo = SpaceObject != null && SpaceObject.active;

                if (displyInfo == true)
                {
                    AdSpaceComponent scritp = SpaceObject.GetComponent<AdSpaceComponent>();
                    displyInfo = scritp != null && scritp.enabled;
                }

                // add to debug list
                if (AdManager.DebugMode && DebugEnabled)
                    if (displyInfo == true && _coveragePercent > 0f)
                    {
                        // The list is cleared only when refreshing. When the ad is off screen or
                        // the debug info is hidden, the last outline is kept.
                        _visibleCornerPoints.Clear(); // clear current state

                        // envelope screen points
                        _visibleArea.AppendEdges(ref _visibleCornerPoints);
                    }



                // check checking
                if (_checkClicking)
                {
                    // check whether we should open landing page
                    Rect tempRect = GetScreenRect();

                    // Only the press frame is checked, and only inside the ad rect. Landing-page
                    // rules are left to CanOpenLandingPage.
                    if (Input.GetMouseButtonDown(0) && tempRect.Contains(Input.mousePosition) && CanOpenLandingPage())
                        OpenLandingPage();
                }
            }
        }

        /// <summary>
        /// Checks whether the ad space satisfies the visibility constraints.
        /// </summary>
        /// <param name="checkPosition"></param>
        internal override bool CanShowContent(bool checkPosition = true)
        {
            if (base.CanShowContent(true) == true && !HasDelayed() && !HasContactRef())
            {
                // parent Object and script
                bool displyInfo = SpaceObject != null && SpaceObject.active;

                if (displyInfo == true)
                {
                    AdSpaceComponent scritp = SpaceObject.GetComponent<AdSpaceComponent>();
                    displyInfo = scritp != null && scritp.enabled;
                }

                // coverage checks
                bool result = _coveragePercent >= AdConfig.MinAreaPercentage && ScreenPercentage >= AdConfig.MinScreenPercentage && displyInfo;

                // watch only for screen positions
                bool extResult = true;

                return result && (checkPosition ? extResult : true);
            }

            return false;
        }
        /// <summary>
        /// Gets ad space performance text for gui display.
        /// </summary>
        /// <returns></returns>
        public override string GetPerformanceText()
        {
            // check whrther to display
            bool displayInfo = SpaceObject != null && SpaceObject.active;

            if (displayInfo == true)
            {
                AdSpaceComponent scritp = SpaceObject.GetComponent<AdSpaceComponent>();
                displayInfo = scritp != null && scritp.enabled;
            }

            if (DebugEnabled == false || displayInfo == false || AdManager.IsLogin() == false || Machine.GetCurrent() != (AdSpaceStatus)ClickStep)
                return string.Empty;

            // collect data
            string result = string.Empty;
            result += StringTable.Get(-660583339) + GetSpaceName() + StringTable.Get(-660583336);
            result += GetContent() == null ? StringTable.Get(-660585439) : GetContent().GetCategory() == AdSpaceCategory.AD_VISIBILITY ? StringTable.Get(-660585424) : GetContent().GetCategory() == AdSpaceCategory.AD_CLICKS ? StringTable.Get(-660585397) : GetContent().GetCategory() == AdSpaceCategory.AD_ACTIONS ? StringTable.Get(-660585380) : StringTable.Get(-660585364);
            result += StringTable.Get(-660583328) + ContactTally + StringTable.Get(-660583336);
            result += StringTable.Get(-660582930) + AccumulatedTime + StringTable.Get(-660583336);
            result += StringTable.Get(-660582967) + DisplayTime + StringTable.Get(-660583336);
            result += StringTable.Get(-660585347) + (HasDelayed() == false ? 0f : (AdConfig.CoolOffPeriod - (LastUpdateTime - ContactTimestamp))) + StringTable.Get(-660583336);
            result += StringTable.Get(-660583023) + ImpressionCount + StringTable.Get(-660583336);
            result += StringTable.Get(-660583000) + Math.Round((double)(AccumulatedTime / ImpressionCount), 2) + StringTable.Get(-660583336);
            result += StringTable.Get(-660585054) + Math.Round((ScreenPercentage * 100f), 2) + StringTable.Get(-660585032);
            result += StringTable.Get(-660585009) + Math.Round((_coveragePercent * 100f), 2) + StringTable.Get(-660585032);
            return result;
        }

        /// <summary>
        /// OnDestroy.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Creates the ad content request for this ad space.
        /// </summary>
        /// <returns></returns>
        internal override AdContentRequest CreateContentRequest()
        {
            // new ad space request
            AdContentRequest adContentRequest = new AdContentRequest();

            // construct request
            adContentRequest.adSpaceName = GetSpaceName();
            adContentRequest.adSpaceFormat = (int)FormatSetting;
            adContentRequest.adSpaceGroup = GroupKey;
            adContentRequest.adSpaceCategory = CategoryBits;
            adContentRequest.allowAlphaTexture = AlphaTextureAllowed;
            adContentRequest.adSpaceEnvironment = (int)EnvironmentSetting;

            return adContentRequest;
        }
    }
}
