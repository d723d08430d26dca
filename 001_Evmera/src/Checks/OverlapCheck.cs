/*
 * Decides each frame which targets count as visible to the camera and how strongly, through an AR
 * or a VR variant chosen by Create. BeforeExecute re-collects canvases on a timer and sizes the
 * results array. Execute then walks every target: it loads the target's nine check points and six
 * area points from a static per-target cache and asks the subclass for an angle multiplier. It
 * then tests check points against the viewport, surface facing and UI cover, and measures the
 * projected area. Targets that pass get duration and visibility factors plus screen boxes, and a
 * final pairwise pass hides a farther target whose check points fall under a nearer target's
 * outline. Per-target state such as targetTransform and screenPoints lives in fields that the
 * helpers read, so it only holds meaning inside the Execute loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Evmera.Checks
{
    /// <summary>
    /// This class is an abstract class for OverlapCheck in AR (android / IOS)
    /// and VR (Leap + Unity Cardboard).
    /// </summary>
    abstract class OverlapCheck : BaseCheck
    {
        /// <summary>
        /// One entry per target, created fresh in BeforeExecute and filled by Execute; GetResults
        /// hands back this same array.
        /// </summary>
        protected OverlapResults[] results;
        /// <summary>
        /// UI canvases whose graphics can cover check points; collected at construction and
        /// re-collected at most once per UPDATE_CANVAS_INTERVAL.
        /// </summary>
        protected Canvas[] canvases;
        /// <summary>
        /// Time.time of the last canvas collection, used to throttle UpdateRaycasters.
        /// </summary>
        protected float updateTimer;

        /// <summary>
        /// Check points cached per target and shared by all instances because the field is static;
        /// they are read from the mesh on the first Execute that sees the target, so later mesh
        /// changes are not picked up.
        /// </summary>
        protected static Dictionary<TargetsManager.Target, Vector3[]> savedCheckPoints =
            new Dictionary<TargetsManager.Target, Vector3[]>();

        /// <summary>
        /// Filled together with savedCheckPoints, so checking a key in one dictionary is enough for
        /// both.
        /// </summary>
        protected static Dictionary<TargetsManager.Target, Vector3[]> savedAreaPoints =
            new Dictionary<TargetsManager.Target, Vector3[]>();

        /// <summary>
        /// Set at the top of each target iteration in Execute and read by the helpers for the
        /// current target.
        /// </summary>
        protected Transform targetTransform;
        protected Texture targetTexture;

        /// <summary>
        /// The nine local-space check points of the current target, in the order GetCheckPoints
        /// returns them.
        /// </summary>
        protected Vector3[] checkPoints;
        /// <summary>
        /// The six local-space area points of the current target, in the order CalculateArea
        /// expects.
        /// </summary>
        protected Vector3[] areaPoints;
        /// <summary>
        /// Screen-pixel positions of the area points, written by IsVisible and turned into the
        /// target's outer box.
        /// </summary>
        protected Vector3[] screenPoints;
        /// <summary>
        /// Summed, then normalized, normal at each of the nine check points, rebuilt for every
        /// target tested; index i matches checkPoints[i].
        /// </summary>
        protected Vector3[] checkPointsNormals = new Vector3[9];
        /// <summary>
        /// Whether check point i faces the camera closely enough, set by CalculatePointsNormal and
        /// read by CheckVisibleCheckpoints.
        /// </summary>
        protected bool[] checkPointsNormalsTest = new bool[9];

        /// <summary>
        /// Screen-space index of UI graphics, queried per layer and per screen position in
        /// RaycastAgainstUI.
        /// </summary>
        protected UIGrid uiGrid;

        /// <summary>
        /// Axis-aligned rectangle in screen pixels.
        /// </summary>
        protected struct Box
        {
            public Vector2 min;
            public Vector2 max;
        }

        public OverlapCheck(Camera camera)
            : base(camera)
        {
            // Five layers, the same count that RaycastAgainstUI scans from 4 down to 0.
            uiGrid = new UIGrid(5);
            UpdateRaycasters();
            updateTimer = Time.time;
        }

        public static OverlapCheck Create(Camera camera)
        {
            // Only VR mode gets the VR variant; every other SDKMode falls to the AR one.
            switch (Mode.mode)
            {
                case SDKMode.VR:
                    return new OverlapCheckVR(camera);
                default:
                    return new OverlapCheckAR(camera);
            }
        }

        protected virtual void UpdateRaycasters()
        {
            // Takes the active canvases at call time, so UI created later is seen only after the
            // next refresh.
            canvases = (Canvas[])Canvas.FindObjectsOfType(typeof(Canvas));
        }

        public override void BeforeExecute(TargetsManager.Target[] targets)
        {
            base.BeforeExecute(targets);

            // With an interval of 2 seconds, a call at 5.1 s after a refresh at 3 s re-collects
            // canvases and resets the timer, while a call at 4.5 s keeps the old list.
            if (Time.time - updateTimer > Constants.OverlapCheck.UPDATE_CANVAS_INTERVAL)
            {
                updateTimer = Time.time;
                UpdateRaycasters();
            }

            // Execute writes into this array without creating it, so BeforeExecute must run before
            // Execute in each cycle.
            results = new OverlapResults[targets.Length];
        }

        public override void Execute()
        {
            // Boxes stay zero-filled for targets that end up not visible; CheckOverlappingUnits
            // skips those targets, so their zero boxes are never compared.
            Box[] boxesOuter = new Box[targets.Length];
            Box[] boxesCheckPoints = new Box[targets.Length];
            // The grid is rebuilt for the current camera before any check point is tested against
            // the UI.
            uiGrid.PrepareGrid(canvases, camera);

            for (int t = 0; t < targets.Length; t++)
            {
                // Must be set before IsVisible runs, because IsVisible and its callees read the
                // current target only through these fields.
                targetTransform = targets[t].renderer.gameObject.transform;
                targetTexture = targets[t].texture;
                // A new result defaults to isVisible false, which is what the target keeps when
                // mulFactor is not positive.
                results[t] = new OverlapResults();
                if (!savedCheckPoints.ContainsKey(targets[t]))
                {
                    savedCheckPoints.Add(targets[t], GetCheckPoints(targets[t].filter.sharedMesh));
                    savedAreaPoints.Add(targets[t], GetAreaPoints(targets[t].filter.sharedMesh));
                }
                checkPoints = savedCheckPoints[targets[t]];
                areaPoints = savedAreaPoints[targets[t]];

                // Created before IsVisible, which writes each area point's screen position into
                // it; it stays all zero if the check points fail.
                screenPoints = new Vector3[areaPoints.Length];

                // A multiplier of zero or less, which the clamped angle factor can produce, skips
                // every further test for this target.
                float mulFactor = CalculateMultiplyingFactor(Camera.main.transform);
                if (mulFactor > 0)
                {
                    float overlapFactor = 0;
                    Vector3[] worldArray, localArray;
                    // Fails when too few check points survive the viewport, facing and UI tests,
                    // or when the subclass rejects the projected area.
                    bool isVisible = IsVisible(ref overlapFactor, out worldArray,
                        out localArray);

                    if (isVisible)
                    {
                        // Projected area scaled by the angle multiplier; for example, an area of
                        // 0.2 with a multiplier of 0.5 gives 0.1.
                        float viewingFactor = overlapFactor * mulFactor;
                        // This default stays in place when viewingFactor lies outside the MINIMAL
                        // to MAXIMUM band.
                        float durationFactor = Constants.OverlapCheck.DURATION_FACTOR;

                        bool validFactors = viewingFactor >= Constants.OverlapCheck.MAXIMUM_OVERLAP_AREA ||
                                 viewingFactor >= Constants.OverlapCheck.MINIMAL_OVERLAP_AREA;

                        if (viewingFactor >= Constants.OverlapCheck.MINIMAL_OVERLAP_AREA &&
                            viewingFactor <= Constants.OverlapCheck.MAXIMUM_OVERLAP_AREA)
                        {
                            // Inside the band the duration factor falls linearly. At viewingFactor
                            // equal to the minimum, completeWatchFactor is 0 and durationFactor is
                            // WORST/BEST; with worst 10 and best 5 that gives 1 + 5/5 * 1 = 2.
                            // When viewingFactor is above the minimum by
                            // MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE, completeWatchFactor is 1 and
                            // durationFactor is 1.
                            float completeWatchFactor =
                                (viewingFactor -
                                 Constants.OverlapCheck.MINIMAL_OVERLAP_AREA) /
                                Constants.OverlapCheck
                                    .MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE;

                            durationFactor = 1 +
                                             (Constants.OverlapCheck
                                                  .DURATION_WORST_CASE -
                                              Constants.OverlapCheck
                                                  .DURATION_BEST_CASE) /
                                             Constants.OverlapCheck
                                                 .DURATION_BEST_CASE *
                                             (1 - completeWatchFactor);
                        }

                        // Only accepted targets get filled results and boxes; continue skips the
                        // isVisible reset below.
                        if (validFactors)
                        {
                            results[t].isVisible = isVisible;
                            results[t].durationFactor = durationFactor;
                            results[t].visibilityFactor = viewingFactor;
                            results[t].worldPoints = worldArray;
                            results[t].localPoints = localArray;
                            // The outer box is in screen pixels from the area points, the
                            // check-point box in screen pixels from the visible check points;
                            // occluded check points, stored as zero, are left out of it.
                            boxesOuter[t] = CreateBoundingBox(screenPoints);
                            boxesCheckPoints[t] = CreateBoundingBox(worldArray.Where(p => p != Vector3.zero).ToArray());
                            continue;
                        }
                    }

                    // Reached when IsVisible failed or the factors were rejected.
                    results[t].isVisible = false;
                }
            }

            // Runs after the loop because occlusion compares the boxes of every pair of targets.
            CheckOverlappingUnits(boxesOuter, boxesCheckPoints, results);
        }

        /// <summary>
        /// Subclass weight for the current target from the camera pose; a value of zero or less
        /// marks the target not visible.
        /// </summary>
        protected abstract float CalculateMultiplyingFactor(Transform cameraTransform);

        /// <summary>
        /// Compares each unordered pair of visible targets once. The target nearer the camera by
        /// world distance keeps its state, and the farther one is hidden if the nearer one's outer
        /// box touches its check-point box. On equal distance the else branch runs, so the
        /// lower-index target is the one that can be hidden. Visibility changes during the loop, so
        /// a target hidden by an earlier pair no longer hides anything in later pairs.
        /// </summary>
        protected virtual void CheckOverlappingUnits(Box[] boundingBoxesOuter, Box[] boundingBoxesCheckPoints,
            OverlapResults[] results)
        {
            for (int a = 0; a < targets.Length; a++)
            {
                for (int b = a + 1; b < targets.Length; b++)
                {
                    if (!results[a].isVisible || !results[b].isVisible)
                    {
                        continue;
                    }

                    float distA = (targets[a].renderer.gameObject.transform.position - camera.transform.position)
                        .magnitude;
                    float distB = (targets[b].renderer.gameObject.transform.position - camera.transform.position)
                        .magnitude;

                    if (distA < distB)
                    {
                        if (BoxesIntersect(boundingBoxesOuter[a], boundingBoxesCheckPoints[b]))
                        {
                            results[b].isVisible = false;
                        }
                    }
                    else
                    {
                        if (BoxesIntersect(boundingBoxesOuter[b], boundingBoxesCheckPoints[a]))
                        {
                            results[a].isVisible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts inverted at the float extremes so the first point sets both corners. With no
        /// points the box stays inverted, and BoxesIntersect returns false for it against any box
        /// with finite corners. Only x and y are used, so depth is ignored.
        /// </summary>
        protected virtual Box CreateBoundingBox(Vector3[] screenPoints)
        {
            Box box = new Box
            {
                max = new Vector2(float.MinValue, float.MinValue),
                min = new Vector2(float.MaxValue, float.MaxValue)
            };

            for (int a = 0; a < screenPoints.Length; a++)
            {
                box.max.x = Mathf.Max(box.max.x, screenPoints[a].x);
                box.max.y = Mathf.Max(box.max.y, screenPoints[a].y);
                box.min.x = Mathf.Min(box.min.x, screenPoints[a].x);
                box.min.y = Mathf.Min(box.min.y, screenPoints[a].y);
            }

            return box;
        }

        /// <summary>
        /// This method converts each of check points into its world and local coordinations, and stores its worldspace and localspace values
        /// in two separate arrays which will then be given as a return value
        /// </summary>
        /// <param name="checkWorldPointsArray">world coordinates</param>
        /// <param name="checkLocalPointsArray">local coordinates</param>
        /// <returns>True, if at least the minimum allowed number of checkpoints are visible (visible means that the checkpoint is see-able by the camera)</returns>
        protected virtual bool CheckVisibleCheckpoints(out Vector3[] checkWorldPointsArray, out Vector3[] checkLocalPointsArray)
        {
            // Refreshes checkPointsNormalsTest for the current target so the facing test below
            // uses the current pose.
            CalculatePointsNormal();
            checkWorldPointsArray = new Vector3[checkPoints.Length];
            checkLocalPointsArray = new Vector3[checkPoints.Length];
            int visiblePointCount = 0;
            for (int i = 0; i < checkPoints.Length; i++)
            {
                Vector3 point = checkPoints[i];
                Vector3 vertex = targetTransform.TransformPoint(point);
                // A point must be inside the viewport and face the camera. Points that fail either
                // test, or that UI covers, stay zero in both arrays and are not counted.
                if (IsInViewport(vertex) && checkPointsNormalsTest[i])
                {
                    Vector3 screenPosition = Camera.main.WorldToScreenPoint(vertex);
                    // Camera.main gives the position for the UI test, while the stored point below
                    // uses this check's own camera.
                    if (RaycastAgainstUI(screenPosition))
                    {
                        checkWorldPointsArray[i] = new Vector3(0, 0, 0);
                        checkLocalPointsArray[i] = new Vector3(0, 0, 0);

                    }
                    else
                    {
                        visiblePointCount++;
                        // Despite the array name, this holds screen pixels with depth in z, and
                        // Execute builds the check-point box from these values.
                        checkWorldPointsArray[i] = camera.WorldToScreenPoint(vertex);
                        // Only x and y of the local point reach FromLocalToTexture, and its
                        // Vector2 result is stored with z set to 0.
                        checkLocalPointsArray[i] = FromLocalToTexture(point, targetTexture);
                    }
                }
                else
                {
                    checkWorldPointsArray[i] = new Vector3(0, 0, 0);
                    checkLocalPointsArray[i] = new Vector3(0, 0, 0);
                }
            }

            // Fewer visible points than the allowed minimum rejects the target, even though both
            // arrays are already filled.
            if (visiblePointCount < Constants.ResultsManager.MINIMUM_ALLOWED_VISIBLE_POINTS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given a WorldSpace position, this method returns whether the point is see-able by the main camera
        /// </summary>
        /// <param name="worldPosition">a vector 3 representing the worldspace position of a point in worldspace</param>
        /// <returns>True if the point is in the viewport (see-able by the camera)</returns>
        protected virtual bool IsInViewport(Vector3 worldPosition)
        {
            Vector3 viewPortPoint = camera.WorldToViewportPoint(worldPosition);
            // A z above 0 keeps points in front of the camera; x and y must lie in [0, 1), so a
            // point exactly on the right or top edge counts as outside.
            return viewPortPoint.z > 0 && viewPortPoint.x >= 0 && viewPortPoint.x < 1 && viewPortPoint.y >= 0 && viewPortPoint.y < 1;
        }

        protected virtual Vector2 FromLocalToTexture(Vector2 localPosition, Texture texture)
        {
            // Shifts local coordinates from -0.5..0.5 to 0..1 before scaling to pixels; for
            // example, local (0.25, -0.5) on a 256 by 128 texture gives (192, 0).
            localPosition += Vector2.one * 0.5f;

            float x = localPosition.x * texture.width;
            float y = localPosition.y * texture.height;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Main method that determines whether an Ad is visible by certain user.
        /// </summary>
        protected virtual bool IsVisible(ref float overlapFactor, out Vector3[] checkWorldPointsArray,
            out Vector3[] checkLocalPointsArray)
        {
            // The area pass only runs for targets whose check points pass first.
            if (!CheckVisibleCheckpoints(out checkWorldPointsArray, out checkLocalPointsArray))
            {
                return false;
            }

            Vector2[] toViewportPoints = new Vector2[areaPoints.Length];

            for (int i = 0; i < areaPoints.Length; i++)
            {
                Vector3 point = targetTransform.TransformPoint(areaPoints[i]);
                // Viewport coordinates run 0 to 1 across the screen, so an area of 1 means the
                // whole screen; the conversion to Vector2 drops depth.
                toViewportPoints[i] = camera.WorldToViewportPoint(point);

                // Screen-pixel copy of the same point, later used for the target's outer box in
                // Execute.
                screenPoints[i] = camera.WorldToScreenPoint(point);
            }

            return ValidOverlapFactor(ref overlapFactor, toViewportPoints);
        }

        /// <summary>
        /// Builds a normal for each check point by summing the unnormalized cross products of the
        /// triangles listed in MESH_VERTEX_INDEX, so larger triangles weigh more. It then marks the
        /// points whose normal lies within an angle limit of the direction to the camera.
        /// </summary>
        private void CalculatePointsNormal()
        {
            Vector3 cameraPosition = camera.transform.position;
            Vector3 cameraForward = camera.transform.forward;
            Vector3 unityForward = targetTransform.forward;

            float forwardDot = Vector3.Dot(cameraForward, unityForward);
            // Flipped is true when the camera and the target face the same general way; otherwise
            // every normal is negated below.
            var flipped = forwardDot > 0f;

            for (int checkPointsNormalIndex = 0; checkPointsNormalIndex < checkPointsNormals.Length; checkPointsNormalIndex++)
            {
                // The reset is needed because the loop below accumulates with +=.
                checkPointsNormals[checkPointsNormalIndex] = Vector3.zero;
            }

            int length = Constants.OverlapCheck.MESH_VERTEX_INDEX.GetLength(0);
            for (int t = 0; t < length; t++)
            {
                int index0 = Constants.OverlapCheck.MESH_VERTEX_INDEX[t, 0];
                int index1 = Constants.OverlapCheck.MESH_VERTEX_INDEX[t, 1];
                int index2 = Constants.OverlapCheck.MESH_VERTEX_INDEX[t, 2];
                // Each triangle also adds its normal to one extra check point given by
                // MESH_VERTEX_QUAD_INDEX.
                int quadIndex = Constants.OverlapCheck.MESH_VERTEX_QUAD_INDEX[t];

                Vector3 point0 = targetTransform.TransformPoint(checkPoints[index0]);
                Vector3 point1 = targetTransform.TransformPoint(checkPoints[index1]);
                Vector3 point2 = targetTransform.TransformPoint(checkPoints[index2]);

                Vector3 cross = Vector3.Cross(point1 - point0, point2 - point0);

                checkPointsNormals[index0] += cross;
                checkPointsNormals[index1] += cross;
                checkPointsNormals[index2] += cross;
                checkPointsNormals[quadIndex] += cross;
            }

            // The limit shrinks as the first point's summed normal turns away from opposing the
            // target's forward. At an angle of 180, alpha is 0 and alphaLim is 90; at 170, alpha
            // is 50 and alphaLim is 72.5. The angle is taken before the normalizing and negation
            // below.
            float alpha = (180 - Vector3.Angle(checkPointsNormals[0], unityForward)) * 5;
            float alphaLim = 90 - alpha * 0.35f;

            for (int normalIndex = 0; normalIndex < 9; normalIndex++)
            {
                checkPointsNormals[normalIndex].Normalize();

                if (!flipped)
                {
                    checkPointsNormals[normalIndex] = checkPointsNormals[normalIndex] * -1;
                }

                Vector3 normal = checkPointsNormals[normalIndex];

                Vector3 point = targetTransform.TransformPoint(checkPoints[normalIndex]);

                // A point passes when the direction to the camera lies within alphaLim degrees of
                // its normal, which may have been negated.
                float angle = Vector3.Angle(cameraPosition - point, normal);

                checkPointsNormalsTest[normalIndex] = (angle < alphaLim);
            }
        }

        /// <summary>
        /// Subclass test of the projected area in viewport units; it sets overlapFactor and returns
        /// whether the target is acceptable.
        /// </summary>
        protected abstract bool ValidOverlapFactor(ref float overlapFactor, Vector2[] toViewportPoints);

        /// <summary>
        /// Returns true when any UI graphic covers the screen position in front of the target.
        /// Layers are scanned from 4 down to 0, and the first covering graphic ends the search.
        /// </summary>
        private bool RaycastAgainstUI(Vector3 screenPosition)
        {
            var ray = camera.ScreenPointToRay(screenPosition);
            var screenPosition2D = new Vector2(screenPosition.x, screenPosition.y);
            var distToTarget = screenPosition.z - camera.nearClipPlane;

            Vector3 rayOrigin = ray.origin;
            Vector3 rayDirection = ray.direction;

            for (var canvasLayerIndex = 4; canvasLayerIndex >= 0; canvasLayerIndex--)
            {
                IList<GraphicInScreenSpace> graphics = uiGrid.GetGraphics(canvasLayerIndex, screenPosition2D);
                for (int graphicIndex = 0; graphicIndex < graphics.Count; graphicIndex++)
                {
                    GraphicInScreenSpace graphic = graphics[graphicIndex];
                    bool screenSpaceOverlay = graphic.renderModeScreenSpaceOverlay;
                    bool graphicIsVisible = true;
                    bool frontFaced = graphic.frontFaced;
                    // The point is inside the graphic's quad when the 2D cross product of each
                    // edge with the vector from the point to that corner has the sign expected for
                    // the graphic's facing. One wrong sign rejects the graphic.
                    for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
                    {
                        var edgeX = graphic.edgeInScreen[cornerIndex].x;
                        var edgeY = graphic.edgeInScreen[cornerIndex].y;
                        var actualPosX = graphic.cornerPointInScreenSpace[cornerIndex].x - screenPosition2D.x;
                        var actualPosY = graphic.cornerPointInScreenSpace[cornerIndex].y - screenPosition2D.y;
                        var wedgeProduct = edgeX * actualPosY - edgeY * actualPosX;

                        if (!frontFaced && wedgeProduct < 0 || frontFaced && wedgeProduct > 0)
                        {
                            graphicIsVisible = false;
                            break;
                        }
                    }

                    if (graphicIsVisible)
                    {
                        // Overlay graphics draw over everything, so containment alone counts as a
                        // hit; other graphics need the plane-distance test.
                        if (!screenSpaceOverlay)
                        {
                            //intersection of line and plane
                            Vector3 planeNormal = graphic.forwardDirection;
                            Vector3 planeOrigin = graphic.position;
                            // Dot product of the plane normal and the ray direction.
                            float denominator = planeNormal.x * rayDirection.x + planeNormal.y * rayDirection.y + planeNormal.z * rayDirection.z;
                            // A ray parallel to the plane (denominator 0) cannot hit it.
                            if (denominator > Mathf.Epsilon || denominator < -Mathf.Epsilon)
                            {
                                // Ray-plane parameter t = n·(planeOrigin - rayOrigin) / n·dir,
                                // which is the distance along the ray to the graphic's plane for a
                                // unit-length direction.
                                float t = (planeNormal.x * (planeOrigin.x - rayOrigin.x) + planeNormal.y * (planeOrigin.y - rayOrigin.y) + planeNormal.z * (planeOrigin.z - rayOrigin.z)) / denominator;
                                float hitDist = t;

                                // Compared with the target depth less the near clip distance; a
                                // plane hit closer than that counts as covering the point.
                                if (hitDist < distToTarget)
                                {
                                    return true;
                                }
                            };
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method takes an array of points representing some area. Then it calculates four triangles from given points, and approximate
        /// the area as a sum of their areas
        /// </summary>
        protected virtual float CalculateArea(Vector2[] points)
        {
            // Uses the four triangles (0,3,1), (1,3,4), (4,2,1) and (2,4,5), so the points must
            // come in GetAreaPoints order and at least six must exist.
            float result = CalculateTriangleArea(points[0], points[3], points[1]);
            result += CalculateTriangleArea(points[1], points[3], points[4]);
            result += CalculateTriangleArea(points[4], points[2], points[1]);
            result += CalculateTriangleArea(points[2], points[4], points[5]);

            return result;
        }

        protected virtual float CalculateTriangleArea(Vector2 a, Vector2 b, Vector2 c)
        {
            // For (0,0), (1,0), (0,1) this gives |0*(0-1) + 1*(1-0) + 0*(0-0)| * 0.5 = 0.5; Abs
            // makes the winding order irrelevant.
            return Mathf.Abs(
                (a.x * (b.y - c.y) + b.x * (c.y - a.y) + c.x * (a.y - b.y)) * 0.5f);
        }

        /// <summary>
        /// Given a mesh, this method gets the points that we will use to calculate the area of the ads
        /// </summary>
        /// <returns>an array of Vector3 representing vertices of the given mesh</returns>
        protected virtual Vector3[] GetAreaPoints(Mesh mesh)
        {
            // Six vertices chosen by CALCULATE_AREA_POINTS, in the order CalculateArea's triangles
            // expect.
            return new Vector3[]
            {
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[0]],
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[1]],
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[2]],
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[3]],
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[4]],
                mesh.vertices[Constants.OverlapCheck.CALCULATE_AREA_POINTS[5]]
            };
        }

        /// <summary>
        /// Given a mesh, this method returns the vertices of the given mesh
        /// </summary>
        protected virtual Vector3[] GetCheckPoints(Mesh mesh)
        {
            // Nine fixed vertex indices, so the mesh needs at least 85 vertices. MESH_VERTEX_INDEX
            // and getAngleFromCameraArray refer to points by their position in this array, so the
            // order matters.
            return new Vector3[]
            {
                mesh.vertices[36],
                mesh.vertices[38],
                mesh.vertices[40],
                mesh.vertices[58],
                mesh.vertices[60],
                mesh.vertices[62],
                mesh.vertices[80],
                mesh.vertices[82],
                mesh.vertices[84]
            };
        }

        /// <summary>
        /// This method calculates the angle between a point and the camera direction in DEGREE.
        /// </summary>
        protected virtual float GetAngleFromForward(Vector3 aPosition, Vector3 bPosition, Vector3 forward)
        {
            // The direction runs from bPosition to aPosition, and Vector3.Angle returns 0 to 180
            // degrees.
            Vector3 direction = aPosition - bPosition;

            return Vector3.Angle(forward, direction.normalized);
        }

        /// <summary>
        /// This method calculates means of angles between the points(vertices) and the camera,
        /// and checks the angle between forward direction of the camera and the vector connection points of the vertices
        /// </summary>
        /// <returns>returns a float value representing the contribution factor of the viewing angle to the duration factor or checks whether duration factor
        /// is >= to a minimum value</returns>
        protected virtual float CalculateViewingAngleFactor(Transform target, Transform cameraTransform)
        {
            // The two angles add up to 180, so the smaller one lies between 0 and 90 and measures
            // the line of sight against the target's face from either side.
            float angleFirst = GetAngleFromForward(target.position, cameraTransform.position, target.forward);
            float angleSecond = GetAngleFromForward(target.position, cameraTransform.position, -target.forward);

            float angle = Mathf.Min(Mathf.Abs(angleFirst), Mathf.Abs(angleSecond));

            // The cosine is 1 head-on and 0 edge-on, so upperBound grows from UPPER_BOUND - 1 to
            // UPPER_BOUND as the view turns oblique, and the clamped factor falls.
            float upperBound = Constants.OverlapCheck.UPPER_BOUND -
                               Mathf.Cos(
                                   Mathf.Deg2Rad * angle);
            return Mathf.Clamp01(1 - (upperBound) / Constants.OverlapCheck.ANGLE_SPAN);
        }

        /// <summary>
        /// Angles between the camera's forward and the directions to check points 0, 2, 4, 6 and 8,
        /// in that order.
        /// </summary>
        protected virtual float[] getAngleFromCameraArray(Transform cameraTransform)
        {
            float angle_1 = GetAngleFromForward(targetTransform.TransformPoint(checkPoints[0]),
                cameraTransform.position, cameraTransform.forward);
            float angle_2 = GetAngleFromForward(targetTransform.TransformPoint(checkPoints[2]),
                cameraTransform.position, cameraTransform.forward);
            float angle_3 = GetAngleFromForward(targetTransform.TransformPoint(checkPoints[4]),
                cameraTransform.position, cameraTransform.forward);
            float angle_4 = GetAngleFromForward(targetTransform.TransformPoint(checkPoints[6]),
                cameraTransform.position, cameraTransform.forward);
            float angle_5 = GetAngleFromForward(targetTransform.TransformPoint(checkPoints[8]),
                cameraTransform.position, cameraTransform.forward);
            return new[] {angle_1, angle_2, angle_3, angle_4, angle_5};
        }

        /// <summary>
        /// Returns the array from the latest BeforeExecute, which Execute fills.
        /// </summary>
        public OverlapResults[] GetResults()
        {
            return results;
        }

        protected virtual bool BoxesIntersect(Box a, Box b)
        {
            // Axis test on x and y; because the comparisons are strict, boxes that only share an
            // edge count as intersecting.
            if (a.max.x < b.min.x) return false;
            if (a.min.x > b.max.x) return false;
            if (a.max.y < b.min.y) return false;
            if (a.min.y > b.max.y) return false;

            return true;
        }
    }
}
