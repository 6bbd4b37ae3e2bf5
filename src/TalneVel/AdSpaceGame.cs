using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalneVel
{
    /// <summary>
    /// Ad space placed on a 3D model: the ad texture goes on one material of its mesh, and the uv
    /// rect (0,0)-(1,1) is mapped back to model space to measure on-screen size, clipping and
    /// viewing angle.
    /// </summary>
    public sealed class AdSpaceGame : AdSpace
    {
        /// <summary>           
        /// Enum representing uv channel
        /// </summary>
        public enum AdSpaceUvSet
        {
            AS_UV = 0,
            AS_UV1 = 1,
            AS_UV2 = 2,
        }

        internal AdSpaceUvSet UvSetMode = AdSpaceUvSet.AS_UV;
        /// <summary>
        /// Default shader texture property. StoreAdSpaceMeshVertices also restores this name when
        /// video on mobile swaps in the shared material.
        /// </summary>
        internal string ShaderProperty = StringTable.Get(-660585310);
        internal string MaterialName = string.Empty;
        private Vector2[] _adSpaceUv = null;
        /// <summary>
        /// Flat list of mesh triangles, three entries per triangle in index-buffer order.
        /// BuildSamples steps through it by 3, so its length must stay a multiple of 3.
        /// </summary>
        private List<KeyValuePair<Vector3, Vector2>> _adSpaceModelVertexUvPairList = new List<KeyValuePair<Vector3, Vector2>>();
        private List<KeyValuePair<Vector3, Vector3>> _boundsVertices = new List<KeyValuePair<Vector3, Vector3>>();
        /// <summary>
        /// One sample per uv rect corner that was found inside a triangle. It holds at most four,
        /// and fewer if a corner lies outside every triangle.
        /// </summary>
        private List<TriangleSample> _boundsIntersections = new List<TriangleSample>();
        private Polygon _visibleScreenArea = null;
        private Polygon3D _modelSpaceArea = null;
        private float _normalToCameraAngle = 0.0f;
        private Mesh _adSpaceMesh = null;
        private Material _adSpaceMeaterial = null;
        private float _adScreenCoveragePercentage = 0.0f;
        /// <summary>
        /// Taken from Camera.main when the object is built. If no camera is tagged main at that
        /// point, this stays null until AdCamera is set.
        /// </summary>
        private Camera _adCamera = Camera.main;
        private List<Vector3> _debugScreenLinesVertices = new List<Vector3>();
        private List<Vector2> _debugScreenLinesCoordinates = new List<Vector2>();
        private bool _isNormalVectorEvaluated = false;

        /// <summary>
        /// The AdSpaceGame constructor.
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
        /// <param name="shaderPropertyTextureName">Shader property name updated by the AdSpace ad.</param>
        /// <param name="advertisingMaterial">Advertising material assigned to the AdSpace game object.</param>
        /// <param name="uvSet">Uv channel for ad space positioning.</param>
        /// <param name="adSpaceEnvironment">Environment to which AdSpace is assigned too.</param>
        public AdSpaceGame(  string name,
                             GameObject gameObject,
                             bool clickable,
                             bool debugging,
                             uint groupId,
                             bool initialize,
                             AdFormat adSpaceFormat,
                             bool allowAlphaTexture,
                             bool restartOnCampaignLimitsReached,
                             string shaderPropertyTextureName,
                             Material advertisingMaterial,
                             AdSpaceUvSet uvSet,
                             AdEnvironment adSpaceEnvironment)
            : base( name,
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
            // A failure here unregisters the ad space instead of throwing, so the caller still
            // gets an object that the manager no longer tracks.
            try
            {
                // setup initial params
                SpaceKind = AdSpaceType.GAME;
                ShaderProperty = shaderPropertyTextureName;
                // Only the name is kept. Materials are later matched by prefix, because runtime
                // material instances get a suffix added to their name.
                MaterialName = advertisingMaterial.name;
                UvSetMode = uvSet;
            }
            catch (Exception e)
            {
                AdManager.UnregisterAdSpace(this);
                // delete ad space
                Logger.LogError(StringTable.Get(-660583735) + SpaceName + StringTable.Get(-660583697) + e.Message);
            }
        }

        /// <summary>
        /// Stays null unless assigned elsewhere. On mobile video it replaces the ad material in
        /// StoreAdSpaceMeshVertices.
        /// </summary>
        private static Material _staticMaterial = null;

        /// <summary>
        /// Gets or sets the shader texture property name that will be changed by the ad content when it is applied.
        /// </summary>
        public string ShaderPropertyTextureName
        {
            get { return ShaderProperty; }
            set { ShaderProperty = value; }
        }

        /// <summary>
        /// Gets or sets the uv channel selected.
        /// </summary>
        public AdSpaceUvSet UvSet
        {
            get { return UvSetMode; }
            set { UvSetMode = value; }
        }

        #region PRIVATE_METHODS
        /// <summary>
        /// Return true if ad space intersections were cached.
        /// </summary>
        private bool IsNormalVectorEvaluated()
        {
            // True once BuildSamples has filled the corner cache. StopRunning clears it so the
            // cache is rebuilt on the next forced update.
            return _isNormalVectorEvaluated;
        }

        /// <summary>
        /// Sets is normal evaluated flag.
        /// </summary>
        /// <param name="booleanStatement"></param>
        private void SetIsNormalVectorEvaluated(bool booleanStatement)
        {
            _isNormalVectorEvaluated = booleanStatement;
        }
        #endregion

        /// <summary>
        /// Gets or sets camera used to visualize 3D ad spaces bounds.
        /// </summary>
        public Camera AdCamera
        {
            get { return _adCamera; }
            set { _adCamera = value; }
        }

        internal override void ValidateFormat()
        {
            // Makes sure the camera carries the named component, and adds it if absent. This needs
            // _adCamera to be non-null.
            Component component = _adCamera.gameObject.GetComponent(StringTable.Get(-660585293));

            if (component == null)
                _adCamera.gameObject.AddComponent(StringTable.Get(-660585293));

            // store ad space mesh and create uv list if available
            StoreAdSpaceMeshVertices();

            // call base class method
            base.ValidateFormat();
        }

        /// <summary>
        /// Caches the uv rect corners together with the triangles that contain them.
        /// </summary>
        internal void BuildSamples()
        {
            // Rebuilt from scratch each time, so calling this again never doubles the corners.
            _boundsIntersections.Clear();

            // uv rect corners, in a fixed order around the rect. The bounds polygons keep this
            // order, so the winding must not change.
            Vector2[] plainPoints = 
            {
                new Vector2(0,     0),
                new Vector2(0,     1),
                new Vector2(1,     1),
                new Vector2(1,     0)
            };

            // iterate through all plane vertices
            foreach (Vector2 plainPoint in plainPoints)
            {
                // iterate through all available vertex triangles
                for (int i = 0; i < _adSpaceModelVertexUvPairList.Count; i += 3)
                {
                    // get model space vertex uv pair
                    KeyValuePair<Vector3, Vector2> vertex0 = _adSpaceModelVertexUvPairList[i];
                    KeyValuePair<Vector3, Vector2> vertex1 = _adSpaceModelVertexUvPairList[i + 1];
                    KeyValuePair<Vector3, Vector2> vertex2 = _adSpaceModelVertexUvPairList[i + 2];

                    // promote to uv triangle
                    Triangle uvTriangle0 = new Triangle(vertex0.Value, vertex1.Value, vertex2.Value); // cache info for later uv -> model space coordinates
                    Triangle3D mxTriangle0 = new Triangle3D(vertex0.Key, vertex1.Key, vertex2.Key); // cache info for later uv -> model space coordinates

                    // Only the first triangle that contains the corner is used. For a corner on a
                    // shared edge, the mesh's triangle order decides which one that is.
                    if (uvTriangle0.Contains(plainPoint))
                    {
                        // create rect to triangle uv intersection vertex
                        TriangleSample uvIntersection0 = new TriangleSample(uvTriangle0, mxTriangle0, plainPoint);

                        _boundsIntersections.Add(uvIntersection0);
                        // Stops at the first hit so each corner adds one sample at most.
                        break;
                    }
                }              
            }

            // translate all vertices to model space
            for (int i = 0; i < _boundsIntersections.Count; i++)
            {
                TriangleSample uvVertex = _boundsIntersections[i];

                // TriangleSample is a struct, so it is passed by ref and written back into the
                // list. Otherwise the computed WorldPoint would be lost.
                SetIntersection(ref uvVertex);
                _boundsIntersections[i] = uvVertex;
            }

            SetIsNormalVectorEvaluated(true);
        }

        /// <summary>
        /// Applies the ad content texture to the advertising material.
        /// </summary>
        /// <param name="adSpaceContentData"></param>
        internal override void ApplyContent(AdContent adSpaceContentData, AudioSource audio, bool HasVideoContent)
        {
            // Both values are set only by StoreAdSpaceMeshVertices, via ValidateFormat. Content
            // that arrives before that, or for an object with no matching material, is ignored.
            if (_adSpaceUv == null || _adSpaceMeaterial == null)
                return; // advertising material not set

            _adSpaceMeaterial.SetTexture(ShaderProperty, adSpaceContentData.Texture);
            // The scale comes from the content, so only part of the texture may fill the 0..1 uv
            // rect.
            _adSpaceMeaterial.SetTextureScale(ShaderProperty, adSpaceContentData.GetScale());

            // cache ad space intersection coordinates
            BuildSamples();
        }

        /// <summary>
        /// Sets model space intersection point.
        /// </summary>
        /// <param name="a"></param>
        private void SetIntersection(ref TriangleSample a)
        {
            // measure distances from sample point to uv triangle vertices
            float distA = Vector2.Distance(a.Triangle2D.FirstVertex, a.Point2D);
            float distB = Vector2.Distance(a.Triangle2D.SecondVertex, a.Point2D);
            float distC = Vector2.Distance(a.Triangle2D.ThirdVertex, a.Point2D);

            // create base vertices set
            Vector2 uvStartPoint, uvEndPoint, uvCornerPoint;
            Vector3 mxStartPoint, mxEndPoint, mxCornerPoint;

            // select the triangle vertex farthest from the sample point; on a tie the first
            if (distA >= distB && distA >= distC)
            {
                // triangle vertices in 2D
                uvStartPoint = a.Triangle2D.FirstVertex;
                uvEndPoint = a.Triangle2D.SecondVertex;
                uvCornerPoint = a.Triangle2D.ThirdVertex;

                // triangle vertices in 3D
                mxStartPoint = a.Triangle3D.VertexA;
                mxEndPoint = a.Triangle3D.VertexB;
                mxCornerPoint = a.Triangle3D.VertexC;
            }
            else if (distB >= distA && distB >= distC)
            {
                // triangle vertices in 2D
                uvStartPoint = a.Triangle2D.SecondVertex;
                uvEndPoint = a.Triangle2D.FirstVertex;
                uvCornerPoint = a.Triangle2D.ThirdVertex;

                // triangle vertices in 3D
                mxStartPoint = a.Triangle3D.VertexB;
                mxEndPoint = a.Triangle3D.VertexA;
                mxCornerPoint = a.Triangle3D.VertexC;
            }
            else
            {
                // triangle vertices in 2D
                uvStartPoint = a.Triangle2D.ThirdVertex;
                uvEndPoint = a.Triangle2D.FirstVertex;
                uvCornerPoint = a.Triangle2D.SecondVertex;

                // triangle vertices in 3D
                mxStartPoint = a.Triangle3D.VertexC;
                mxEndPoint = a.Triangle3D.VertexA;
                mxCornerPoint = a.Triangle3D.VertexB;
            }

            // create ray for uv triangle
            Ray uvRay = new Ray(uvStartPoint, a.Point2D - uvStartPoint);
            Ray uvCornerRay = new Ray(uvEndPoint, uvCornerPoint - uvEndPoint);

            // find uv triangle and rect intersection
            Vector3 uvIntersection;

            if (RayUtility.Intersect(uvRay, uvCornerRay, out uvIntersection))
            {
                // get intersection to corner vertex scale param in uv space
                float startTOUvIntersection = Vector2.Distance(uvEndPoint, (Vector2)uvIntersection);
                float startTOUvEnd = Vector2.Distance(uvEndPoint, uvCornerPoint);

                // calculate model space corner position
                Vector3 intersectionCorner = mxEndPoint + (mxCornerPoint - mxEndPoint) * (startTOUvIntersection / startTOUvEnd);

                // find corner to uv intersection
                float uvToUvIntersection = Vector2.Distance((Vector2)uvIntersection, a.Point2D);
                float uvToUvStart = Vector2.Distance((Vector2)uvIntersection, uvStartPoint);

                // use scaled corner to get intersection point
                Vector3 modelSpaceIntersection = intersectionCorner + (mxStartPoint - intersectionCorner) * (uvToUvIntersection / uvToUvStart);

                // save mx intersection
                a.WorldPoint = modelSpaceIntersection;
            }
            else
            {
                // On a miss WorldPoint stays Vector3.zero, so that corner collapses to the model
                // origin.
                Logger.LogWarning(StringTable.Get(-660585280)); // could not find intersection
            }
        }

        /// <summary>
        /// Updates cached visibility data of the ad space.
        /// </summary>
        /// <param name="time"></param>
        internal override void UpdateStateMachine(float time)
        {
            // The base update runs first, because VisibleOnScreen and the content state used below
            // come from it.
            base.UpdateStateMachine(time);

            if (HasAdContent() || IsForced())
            {
                // cache ad space intersection coordinates
                if (HasAdContent() == false &&
                   IsForced() == true)
                {
                    // if so then create intersection rects
                    if (IsNormalVectorEvaluated() == false)
                    {
                        BuildSamples();
                    }
                }

                _debugScreenLinesCoordinates.Clear();
                _debugScreenLinesVertices.Clear();

                // get ad space bounds in screen space
                Polygon[] screenSpaceBounds = GetAdSpaceGamePerformance();
                // Index 1 is the polygon clipped to the screen. When the object is not on screen,
                // an empty polygon gives zero visible area.
                _visibleScreenArea = screenSpaceBounds != null ? screenSpaceBounds[1] : new Polygon();

                // get ad space bounds in model space
                Polygon3D[] modelSpaceBounds = GetAdSpaceModelSpaceBounds();
                if (modelSpaceBounds == null)
                {
                    _modelSpaceArea = new Polygon3D();
                }
                else
                {
                    // store unclipped bounds
                    _modelSpaceArea = modelSpaceBounds[0];

                    // Share of the ad's world-space area left inside the frustum. A zero unclipped
                    // area, such as all corners collapsed, gives a division by zero. This value
                    // keeps its old number when the bounds are null.
                    _adScreenCoveragePercentage = modelSpaceBounds[1].Area() / modelSpaceBounds[0].Area();
                }

                // calculate normal vs look at angle
                Vector3 modelSpaceLookAt = _modelSpaceArea.Normal();
                Vector3 planeVertexOrigin = _modelSpaceArea.Centroid();
                Vector3 transformForward = _adCamera.transform.forward;
                // The reversed camera forward is compared with the surface normal, so 0 degrees
                // means the ad faces the camera head-on.
                _normalToCameraAngle = Vector3.Angle(transformForward * -1f, modelSpaceLookAt);

                // cache visible area percentage
                ScreenPercentage = CalculateVisibleAreaPercentage();

                // if debugging then cache visible corners
                if (AdManager.DebugMode && DebugEnabled && ScreenPercentage > 0f)
                {
                    _visibleScreenArea.AppendEdges(ref _debugScreenLinesCoordinates);
                    _debugScreenLinesVertices.Add(planeVertexOrigin);
                    // Normal line drawn 2 world units long from the centroid, for the debug view.
                    _debugScreenLinesVertices.Add(planeVertexOrigin + (modelSpaceLookAt * 2f));
                }
            }
        }

        /// <summary>
        /// Used only for debugging
        /// </summary>
        internal override void DrawDebugInfo()
        {
            // render ad space bounds and frustum bounds
            if (VisibleOnScreen && AdSpace.DebugMaterial != null && AdManager.IsLogin() && Machine.GetCurrent() == (AdSpaceStatus)ClickStep)
            {
                // Green when the visibility check passes, red when it fails.
                Color col = CanShowContent(true) ? Color.green : Color.red;

                for (var jj = 0; jj < AdSpace.DebugMaterial.passCount; ++jj)
                {
                    // ini earlier defined material
                    AdSpace.DebugMaterial.SetPass(jj);


                    // The first pass draws world-space vertices, the normal line, using the
                    // current camera matrices.
                    GL.PushMatrix();

                    // ini new rendering type
                    GL.Begin(GL.LINES);

                    GL.Color(col);

                    foreach (Vector3 v in _debugScreenLinesVertices)
                    {
                        GL.Vertex(v);
                    }

                    GL.End();

                    GL.PopMatrix();

                    // render bounds in screen space

                    // ini rendering type
                    GL.PushMatrix();

                    // The second pass switches to pixel coordinates with the origin at the bottom
                    // left, to match the WorldToScreenPoint output.
                    GL.LoadPixelMatrix(0, Screen.width, 0, Screen.height);

                    // ini new rendering type
                    GL.Begin(GL.LINES);

                    GL.Color(col);

                    foreach (Vector2 v in _debugScreenLinesCoordinates)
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
            // Remaining cool-off is shown only while delayed: CoolOffPeriod minus the time since
            // the last contact.
            result += StringTable.Get(-660585347) + (HasDelayed() == false ? 0f : (AdConfig.CoolOffPeriod - (LastUpdateTime - ContactTimestamp))) + StringTable.Get(-660583336);
            result += StringTable.Get(-660583023) + ImpressionCount + StringTable.Get(-660583336);          
            // With ImpressionCount at 0 the division yields no finite number.
            result += StringTable.Get(-660583000) + Math.Round((double)(AccumulatedTime / ImpressionCount), 2) + StringTable.Get(-660583336);
            result += StringTable.Get(-660585066) + _normalToCameraAngle + StringTable.Get(-660583336);
            result += StringTable.Get(-660585054) + Math.Round(ScreenPercentage * 100f, 2) + StringTable.Get(-660585032);
            result += StringTable.Get(-660585009) + Math.Round(_adScreenCoveragePercentage * 100f, 2) + StringTable.Get(-660585032);


            return result;

        }

        /// <summary>
        /// Gets ad space bounds in world space, unclipped and clipped by the camera frustum.
        /// </summary>
        private Polygon3D[] GetAdSpaceModelSpaceBounds()
        {
            if (VisibleOnScreen)
            {
                List<Vector3> v = new List<Vector3>();

                // get ad space bounds vertices in model space
                for (int i = 0; i < _boundsIntersections.Count; i++)
                {

                    // Samples are in model space. TransformPoint puts them in world space using
                    // the object's current transform.
                    Vector3 modelSpaceVertex = SpaceObject.transform.TransformPoint(_boundsIntersections[i].WorldPoint);
                    v.Add(modelSpaceVertex);
                }

                // get ad space bounds frustum clip-space
                Polygon3D[] result = new Polygon3D[2];
                result[0] = new Polygon3D(v.ToArray());

                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(_adCamera);
                // Index 0 is the full quad and index 1 is the part inside the camera frustum. The
                // coverage ratio divides the second by the first.
                result[1] = result[0].ClipByPlanes(planes);

                return result;
            }

            return null;

        }

        /// <summary>
        /// Gets ad space bounds in screen space, unclipped and clipped by the screen.
        /// </summary>
        private Polygon[] GetAdSpaceGamePerformance()
        {
            if (VisibleOnScreen)
            {
                // new screen space bounds
                List<Vector2> _bounds = new List<Vector2>();
                _boundsVertices.Clear();

                // get ad space bounds vertices in model space and screen space
                for (int i = 0; i < _boundsIntersections.Count; i++)
                {
                    Vector3 modelSpaceVertex = SpaceObject.transform.TransformPoint(_boundsIntersections[i].WorldPoint);

                    // transfer world to screen space
                    Vector3 screenSpaceVertex = _adCamera.WorldToScreenPoint(modelSpaceVertex);

                    _boundsVertices.Add(new KeyValuePair<Vector3, Vector3>(modelSpaceVertex, screenSpaceVertex));
                }

                // clip vertices behind camera
                for (int i = 0; i < _boundsVertices.Count; i++)
                {
                    KeyValuePair<Vector3, Vector3> vertex = _boundsVertices[i];
                    Vector3 screenSpaceVertex = vertex.Value;

                    // A negative z in WorldToScreenPoint means the point is behind the camera,
                    // where projecting it would mirror it onto the screen.
                    if (screenSpaceVertex.z < 0f)
                    {
                        // Wraps around, so the first and last corners count as neighbours of the
                        // closed polygon.
                        int index = i != 0 ? i - 1 : _boundsVertices.Count - 1;
                        KeyValuePair<Vector3, Vector3> prevVertex = _boundsVertices[index];

                        index = (i + 1 < _boundsVertices.Count) ? i + 1 : 0;
                        KeyValuePair<Vector3, Vector3> nextVertex = _boundsVertices[index];

                        // camera frustum clip plane
                        Vector3 nearTopLeft = _adCamera.ScreenToWorldPoint(new Vector3(0, 0, _adCamera.nearClipPlane));
                        Vector3 nearTopRight = _adCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, _adCamera.nearClipPlane));
                        Vector3 nearBottomLeft = _adCamera.ScreenToWorldPoint(new Vector3(0, Screen.height, _adCamera.nearClipPlane));
                        // Near plane built from three corners at the near-clip depth, so edges can
                        // be cut where they cross it.
                        Plane nearPlane = new Plane(nearTopLeft, nearTopRight, nearBottomLeft);

                        // first vertex

                        Vector3 scrPosOnFirstLine = prevVertex.Value;
                        // Each edge toward a neighbour in front of the camera is cut at the near
                        // plane. A hidden corner can therefore add 0, 1 or 2 points, and the
                        // polygon may gain or lose vertices.
                        if (scrPosOnFirstLine.z >= 0)
                        {
                            Vector3 originOne = prevVertex.Key - vertex.Key;
                            Ray rayOne = new Ray(vertex.Key, originOne);

                            float distanceOne = 0;
                            if (nearPlane.Raycast(rayOne, out distanceOne))
                            {
                                originOne.Normalize();
                                // The direction is normalized before scaling, because the raycast
                                // distance is measured along the ray in world units.
                                originOne *= distanceOne;


                                _bounds.Add(_adCamera.WorldToScreenPoint(vertex.Key + originOne));
                            }
                        }

                        Vector3 scrPosOnSecondLine = nextVertex.Value;
                        if (scrPosOnSecondLine.z >= 0)
                        {
                            Vector3 originTwo = nextVertex.Key - vertex.Key;
                            Ray rayTwo = new Ray(vertex.Key, originTwo);

                            float distanceTwo = 0;
                            if (nearPlane.Raycast(rayTwo, out distanceTwo))
                            {
                                originTwo.Normalize();
                                originTwo *= distanceTwo;

                                _bounds.Add(_adCamera.WorldToScreenPoint(vertex.Key + originTwo));
                            }
                        }
                    }
                    else
                    {
                        _bounds.Add(screenSpaceVertex);
                    }
                }

                // get ad space bounds frustum clip-space in screen coordinates
                Polygon[] result = new Polygon[2];
                result[0] = new Polygon(_bounds.ToArray());

                // The clip rect starts at pixel 1, not 0.
                Bounds2D screenBound = new Bounds2D(new Vector2(1, 1), new Vector2(Screen.width, Screen.height));
                result[1] = result[0].Clip(screenBound);

                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets percentage of the screen occupied by the visible ad space area.
        /// </summary>
        private float CalculateVisibleAreaPercentage()
        {
            VisibleArea = _visibleScreenArea.Area();          // visible area
            // Example: 1920×1080 gives 2,073,600 px. A visible area of 207,360 px gives 0.1.
            float mxArea = Screen.width * Screen.height;            // full occupation

            // ignore values greater than 1.0f
            return Math.Min(VisibleArea / mxArea, 1.0f);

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

        /// <summary>
        /// Checks whether the ad space satisfies the visibility constraints.
        /// </summary>
        /// <param name="checkPosition"></param>
        internal override bool CanShowContent(bool checkPosition = true)
        {
            // The base check is always run with true, whatever checkPosition is. An ad space still
            // delayed or with a contact reference fails outright.
            if (base.CanShowContent(true) == true && !HasDelayed() && !HasContactRef())
            {
                // check visible screen area
                bool visibleAreaPercentageConstraint = ScreenPercentage >= AdConfig.MinScreenPercentage;

                // check angle to camera
                bool angleConstraint = _normalToCameraAngle <= AdConfig.AngleThreshold;

                bool screenSpacePercentageResult = _adScreenCoveragePercentage >= AdConfig.MinAreaPercentage;      // ad space area inside frustum

                // All three thresholds come from AdConfig: screen share, facing angle in degrees,
                // and the share of area inside the frustum.
                bool returnValue = visibleAreaPercentageConstraint && angleConstraint && screenSpacePercentageResult;

                bool extResult = true;

                return returnValue && (checkPosition ? extResult : true);
            }

            return false;
        }

        /// <summary>
        /// Stores ad space mesh triangles with their uv coordinates.
        /// </summary>
        private void StoreAdSpaceMeshVertices()
        {
            _adSpaceModelVertexUvPairList.Clear();

            // MeshFilter wins over SkinnedMeshRenderer. Reading .mesh makes an instance of the
            // mesh for this object.
            MeshFilter meshFilter = SpaceObject.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                _adSpaceMesh = meshFilter.mesh;
                if (_adSpaceMesh == null)
                    _adSpaceMesh = meshFilter.sharedMesh;
            }
            else
            {
                SkinnedMeshRenderer skinnedMeshRenderer = SpaceObject.GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                    _adSpaceMesh = skinnedMeshRenderer.sharedMesh;
            }

            if (_adSpaceMesh != null)
            {
                // select uv channel
                _adSpaceUv = UvSetMode == AdSpaceUvSet.AS_UV ? _adSpaceMesh.uv : UvSetMode == AdSpaceUvSet.AS_UV1 ? _adSpaceMesh.uv1 : _adSpaceMesh.uv2;

                Material[] replacedMaterials = null;
                int replacedIndex = 0;

                // Material slot i is treated as submesh i, so the renderer's materials must line
                // up with the mesh's submeshes.
                for (int i = 0; i < SpaceObject.renderer.materials.Length; i++)
                {
                    Material material = SpaceObject.renderer.materials[i];

                    // Only the first material that matches both the name prefix and the shader
                    // property is used.
                    if (material.name.StartsWith(MaterialName) && material.HasProperty(ShaderProperty))
                    {
                        int[] triangles = _adSpaceMesh.GetTriangles(i);
                        foreach (int index in triangles)
                        {
                            // Each index pushes one pair, so every three entries form one
                            // triangle. The vertices array is fetched on each access here.
                            _adSpaceModelVertexUvPairList.Add(new KeyValuePair<Vector3, Vector2>(_adSpaceMesh.vertices[index], _adSpaceUv[index]));
                        }

                        // video content on mobile platforms replaces the advertising material
                        if (IsVideo() && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer))
                        {
                            replacedMaterials = SpaceObject.renderer.materials;
                            replacedIndex = i;
                        }
                        else
                        {
                            _adSpaceMeaterial = material;
                        }
                        break;
                    }
                }

                // The swap is done after the loop because the materials array is a copy. Writes
                // count only once they are assigned back to the renderer.
                if (replacedMaterials != null)
                {
                    replacedMaterials[replacedIndex] = _staticMaterial;
                    _adSpaceMeaterial = _staticMaterial;
                    ShaderProperty = StringTable.Get(-660585310);
                    SpaceObject.renderer.materials = replacedMaterials;
                }
            }
        }

        internal override void StopRunning()
        {
            SetIsNormalVectorEvaluated(false);
            base.StopRunning();
        }

        /// <summary>
        /// Uv rect corner with its containing triangle in uv and model space.
        /// </summary>
        private struct TriangleSample
        {
            public Triangle Triangle2D;
            public Triangle3D Triangle3D;
            public Vector2 Point2D;
            public Vector3 WorldPoint;

            public TriangleSample(Triangle triangle2D, Triangle3D triangle3D, Vector2 point2D)
            {
                Triangle2D = triangle2D;
                Triangle3D = triangle3D;
                Point2D = point2D;
                WorldPoint = Vector3.zero;
            }
        }
    }
}
