/*
 * Sorts the UI graphics of a set of canvases into a stack of ever finer screen grids, so a screen
 * point can be mapped quickly to the graphics whose screen bounding box covers it. PrepareGrid
 * must run before GetGraphics. It sizes the levels from the camera's pixel rect and projects every
 * graphic's four corners to the screen, pulling corners behind the near plane onto it. It keeps
 * the graphics that touch the screen and files each into the level whose cells fit its size. Level
 * i splits the screen into 2^i by 2^i cells. Entries are pooled objects that return to the pool
 * when the next PrepareGrid clears the grid.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using RenderMode = UnityEngine.RenderMode;

namespace Evmera.Checks
{
    class UIGrid
    {
        /// <summary>
        /// Holds one layer per level; level i has 1&lt;&lt;i cells per side, so a depth of 4 builds
        /// 1+4+16+64 = 85 cells.
        /// </summary>
        UIGridLayer[] uiGridLayers;
        int depth;
        List<GraphicInScreenSpace> allGraphics;
        /// <summary>
        /// Cell size per level, each half the one above. Level 0 is the camera's full pixel rect
        /// and also serves as the screen bounds for culling.
        /// </summary>
        Rect[] gridCellSize;
        /// <summary>
        /// Half the cell size per level. A graphic goes to the first level at which its width or
        /// its height exceeds this.
        /// </summary>
        Rect[] gridSizeMinimum;
        /// <summary>
        /// Scratch buffers for the four corners of the graphic being processed, reused across
        /// graphics and calls.
        /// </summary>
        Vector3[] worldCorners;
        Vector3[] screenCorners;
        bool[] pointBehindCamera;
        /// <summary>
        /// Indexed by Unity layer (32 entries). True means the camera's culling mask excludes that
        /// layer, so its graphics are skipped.
        /// </summary>
        bool[] layerSpeedTable;

        public UIGrid(int depth)
        {
            this.depth = depth;
            uiGridLayers = new UIGridLayer[depth];
            gridCellSize = new Rect[depth];
            gridSizeMinimum = new Rect[depth];
            worldCorners = new Vector3[4];
            screenCorners = new Vector3[4];
            pointBehindCamera = new bool[4];
            allGraphics = new List<GraphicInScreenSpace>(1000);

            for (int i = 0; i < depth; i++)
            {
                gridCellSize[i] = new Rect();
                gridSizeMinimum[i] = new Rect();
                uiGridLayers[i] = new UIGridLayer(i);
            }
            layerSpeedTable = new bool[32];
        }

        /// <summary>
        /// Returns the live list of the cell that contains position at the given level, or a shared
        /// empty list when position is off the grid. The list and its entries hold only until the
        /// next PrepareGrid.
        /// </summary>
        public List<GraphicInScreenSpace> GetGraphics(int layerIndex, Vector2 position)
        {
            var gridCellWidth = gridCellSize[layerIndex].width;
            var gridCellHeight = gridCellSize[layerIndex].height;
            return uiGridLayers[layerIndex].GetGraphics(gridCellWidth, gridCellHeight, position);
        }

        /// <summary>
        /// Order matters: sizes and the layer table must be current before projection, and
        /// projection fills allGraphics, which the grid pass then reads.
        /// </summary>
        public void PrepareGrid(Canvas[] canvases, Camera camera)
        {
            RecalculateGridSizes(camera);
            ProcessGraphicsToScreenRect(canvases, camera);
            ProcessGraphicsToGrids();
        }

        private void ProcessGraphicsToScreenRect(Canvas[] canvases, Camera camera)
        {
            // Returns the last pass's entries to the pool through the cells before new ones are
            // taken.
            Clear();
            var cameraPosition = camera.transform.position;
            var cameraForward = camera.transform.forward;
            for (int canvasIndex = 0; canvasIndex < canvases.Length; canvasIndex++)
            {
                var canvas = canvases[canvasIndex];
                var isOverlay = canvas.renderMode == RenderMode.ScreenSpaceOverlay;
                float nearClipPlane = 0;
                // Overlay canvases use no camera: their corners' world coordinates are taken as
                // screen positions as they stand, and no clipping happens.
                Camera cam = isOverlay ? null : camera;
                var planeDistance = 0.0f;
                Vector3 planeNormal = new Vector3();
                if (!isOverlay)
                {
                    nearClipPlane = cam.nearClipPlane;
                    planeNormal = Vector3.Normalize(cameraForward);
                    // Near clip plane in the form dot(n, p) + planeDistance = 0, with n the
                    // camera's forward; points in front of it give a positive value.
                    planeDistance = -Vector3.Dot(cameraForward, cam.transform.position + cameraForward * nearClipPlane);
                }
                IList<Graphic> graphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
                var gridCellWidth = gridCellSize[0].width;
                var gridCellHeight = gridCellSize[0].height;
                int graphicsCount = graphics.Count;
                for (int graphicIndex = 0; graphicIndex < graphicsCount; graphicIndex++)
                {
                    var graphic = graphics[graphicIndex];
                    RectTransform graphicTransform = graphic.rectTransform;
                    // Graphics on layers the camera does not render are never projected or filed.
                    var skip = layerSpeedTable[graphicTransform.gameObject.layer];
                    if (skip)
                    {
                        continue;
                    }
                    graphicTransform.GetWorldCorners(worldCorners);
                    float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
                    var behindCamera = 0;
                    if (!isOverlay)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            pointBehindCamera[j] = false;
                            screenCorners[j] = cam.WorldToScreenPoint(worldCorners[j]);
                            // The z of WorldToScreenPoint is depth along the camera's view, so a
                            // corner nearer than the near plane, or behind the camera, counts as
                            // hidden.
                            if (screenCorners[j].z < nearClipPlane)
                            {
                                behindCamera++;
                                pointBehindCamera[j] = true;
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            screenCorners[j] = worldCorners[j];
                        }
                    }
                    // When a quad is only partly behind the camera, each hidden corner is slid
                    // along the edge to a visible neighbour (or, with no visible neighbour, along
                    // the diagonal to the one visible corner) until it meets the near plane, so its
                    // projection is not mirrored.
                    if (behindCamera > 0 && behindCamera < 4)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            if (pointBehindCamera[j])
                            {
                                // Neighbours wrap around the four corners: corner 0's previous
                                // corner is 3, and corner 3's next corner is 0.
                                var preIndex = (j - 1) < 0 ? 3 : (j - 1);
                                var nextIndex = (j + 1) == 4 ? 0 : (j + 1);
                                var inFrontOfCameraPoint = Vector3.zero;
                                // pointBehindCamera is not updated after a corner is moved, so
                                // only corners that were visible from the start serve as anchors.
                                if (!pointBehindCamera[preIndex])
                                {
                                    inFrontOfCameraPoint = worldCorners[preIndex];
                                }
                                else if (!pointBehindCamera[nextIndex])
                                {
                                    inFrontOfCameraPoint = worldCorners[nextIndex];
                                }
                                else
                                {
                                    inFrontOfCameraPoint = worldCorners[(j + 2) % 4];
                                }
                                Vector3 point1 = worldCorners[j];
                                float x = point1.x - inFrontOfCameraPoint.x;
                                float y = point1.y - inFrontOfCameraPoint.y;
                                float z = point1.z - inFrontOfCameraPoint.z;
                                // Unit direction from the visible anchor towards the hidden
                                // corner. A zero-length edge gives a zero direction, which later
                                // leaves the corner where it is.
                                float distance = Mathf.Sqrt(x * x + y * y + z * z);
                                if (distance > Mathf.Epsilon)
                                {
                                    x /= distance;
                                    y /= distance;
                                    z /= distance;
                                }
                                else
                                {
                                    x = 0;
                                    y = 0;
                                    z = 0;
                                }
                                float denominator = x * planeNormal.x + y * planeNormal.y + z * planeNormal.z;
                                // Ray-plane intersection: planeDistanceResult is minus the
                                // anchor's signed distance to the near plane, and denominator is
                                // the direction's component along the normal. Example: an anchor 5
                                // units in front with a denominator of -0.5 gives num = 10, and
                                // moving 10 units along the direction lands exactly on the plane.
                                float planeDistanceResult = -(inFrontOfCameraPoint.x * planeNormal.x +
                                    inFrontOfCameraPoint.y * planeNormal.y + inFrontOfCameraPoint.z * planeNormal.z) - planeDistance;
                                float num = 0;
                                bool convergencePointAfterCamera;
                                // An edge parallel to the plane, or an intersection that is not
                                // ahead of the anchor, leaves the corner and its projection
                                // unchanged.
                                if (Mathf.Abs(denominator) < Mathf.Epsilon)
                                {
                                    num = 0;
                                    convergencePointAfterCamera = false;
                                }
                                else
                                {
                                    num = planeDistanceResult / denominator;
                                    convergencePointAfterCamera = num > 0;
                                }
                                if (convergencePointAfterCamera)
                                {
                                    worldCorners[j].x = inFrontOfCameraPoint.x + x * num;
                                    worldCorners[j].y = inFrontOfCameraPoint.y + y * num;
                                    worldCorners[j].z = inFrontOfCameraPoint.z + z * num;
                                    screenCorners[j] = cam.WorldToScreenPoint(worldCorners[j]);
                                }
                            }
                        }
                    }
                    // Screen-space bounding box of the corners after clipping.
                    for (int j = 0; j < 4; j++)
                    {
                        if (minX > screenCorners[j].x)
                        {
                            minX = screenCorners[j].x;
                        }
                        if (maxX < screenCorners[j].x)
                        {
                            maxX = screenCorners[j].x;
                        }
                        if (minY > screenCorners[j].y)
                        {
                            minY = screenCorners[j].y;
                        }
                        if (maxY < screenCorners[j].y)
                        {
                            maxY = screenCorners[j].y;
                        }
                    }
                    // A graphic is kept only if at least one corner was in front and its box
                    // overlaps the rect from (0,0) to the screen size; a box that only touches an
                    // edge still counts.
                    var valid = behindCamera < 4 && (!(maxY < 0) && !(minY > gridCellHeight) && !(maxX < 0) && !(minX > gridCellWidth));
                    if (valid)
                    {
                        var forward = graphicTransform.forward;
                        var position = graphicTransform.position;
                        var rect = new Rect(minX, minY, maxX - minX, maxY - minY);
                        var graphicInScreenSpace = GraphicInScreenSpace.GetGraphicInScreenSpaceFromPool();
                        graphicInScreenSpace.rect = rect;
                        graphicInScreenSpace.rectTransform = graphicTransform;
                        graphicInScreenSpace.forwardDirection = forward;
                        graphicInScreenSpace.position = position;
                        graphicInScreenSpace.renderModeScreenSpaceOverlay = isOverlay;
                        // True when the graphic's forward axis and the camera's forward point in
                        // opposite directions, that is, when their dot product is negative.
                        graphicInScreenSpace.frontFaced = forward.x * cameraForward.x + forward.y * cameraForward.y + forward.z * cameraForward.z < 0;
                        for (int j = 0; j < 4; j++)
                        {
                            graphicInScreenSpace.cornerPointInScreenSpace[j].x = screenCorners[j].x;
                            graphicInScreenSpace.cornerPointInScreenSpace[j].y = screenCorners[j].y;

                            // Create edges
                            var j2 = j + 1;
                            if (j2 == 4)
                            {
                                j2 = 0;
                            }

                            // Edge j runs from corner j to corner j+1, and edge 3 closes back to
                            // corner 0; for example, corners (0,0) and (10,0) give the edge
                            // (10,0).
                            graphicInScreenSpace.edgeInScreen[j].x = screenCorners[j2].x - screenCorners[j].x;
                            graphicInScreenSpace.edgeInScreen[j].y = screenCorners[j2].y - screenCorners[j].y;
                        }

                        allGraphics.Add(graphicInScreenSpace);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a level for each graphic and registers it in every cell its box overlaps at that
        /// level.
        /// </summary>
        private void ProcessGraphicsToGrids()
        {
            for (int i = 0, count = allGraphics.Count; i < count; i++)
            {
                var graphic = allGraphics[i];
                var width = graphic.rect.width;
                var height = graphic.rect.height;
                var fullFitWidthIndex = depth - 1;
                var fullFitHeightIndex = depth - 1;

                for (int j = 0; j < depth; j++)
                {
                    if (width > gridSizeMinimum[j].width)
                    {
                        fullFitWidthIndex = j;
                        break;
                    }
                }

                for (int j = 0; j < depth; j++)
                {
                    if (height > gridSizeMinimum[j].height)
                    {
                        fullFitHeightIndex = j;
                        break;
                    }
                }

                // Taking the smaller index picks the first level at which either side exceeds the
                // minimum. Example: at 1920x1080 with depth 4, a 300x100 box gives width index 2
                // and height index 3. The width minima are 960, 480, 240, 120 and the height
                // minima 540, 270, 135, 67.5. So it lands on level 2 with 480x270 cells. Above
                // level 0 neither side then exceeds a cell, so a box covers at most 2x2 cells.
                var depthIndex = fullFitWidthIndex < fullFitHeightIndex ? fullFitWidthIndex : fullFitHeightIndex;
                var gridCellWidth = gridCellSize[depthIndex].width;
                var gridCellHeight = gridCellSize[depthIndex].height;
                // Cell indices come from flooring the box edges. Indices outside the grid, such as
                // -1 for a box starting left of the screen, are dropped in AddGraphics.
                var xMin = Mathf.FloorToInt(graphic.rect.xMin / gridCellWidth);
                var yMin = Mathf.FloorToInt(graphic.rect.yMin / gridCellHeight);
                var xMax = Mathf.FloorToInt(graphic.rect.xMax / gridCellWidth);
                var yMax = Mathf.FloorToInt(graphic.rect.yMax / gridCellHeight);
                uiGridLayers[depthIndex].AddGraphics(graphic, xMin, yMin, xMax, yMax);
            }
        }

        private void RecalculateGridSizes(Camera camera)
        {
            var screenWidth = camera.pixelRect.width;
            var screenHeight = camera.pixelRect.height;
            // The sizes are rebuilt only when the camera's pixel size changes. The rects start at
            // zero, so the first call with a non-zero screen always rebuilds.
            if (Mathf.Abs(gridCellSize[0].width - screenWidth) > Mathf.Epsilon ||
                Mathf.Abs(gridCellSize[0].height - screenHeight) > Mathf.Epsilon)
            {
                gridCellSize[0] = camera.pixelRect;
                gridSizeMinimum[0].width = gridCellSize[0].width / 2;
                gridSizeMinimum[0].height = gridCellSize[0].height / 2;
                for (int i = 1; i < depth; i++)
                {
                    gridCellSize[i].width = gridCellSize[i - 1].width / 2;
                    gridCellSize[i].height = gridCellSize[i - 1].height / 2;
                    gridSizeMinimum[i].width = gridSizeMinimum[i - 1].width / 2;
                    gridSizeMinimum[i].height = gridSizeMinimum[i - 1].height / 2;
                }
            }
            var cullingMask = camera.cullingMask;
            for (int i = 0; i < 32; i++)
            {
                // A clear bit i in the culling mask marks layer i to be skipped. Unlike the sizes,
                // this table is refilled on every call.
                layerSpeedTable[i] = (cullingMask & (1 << i)) == 0;
            }
        }

        private void Clear()
        {
            allGraphics.Clear();
            for (int i = 0; i < depth; i++)
            {
                uiGridLayers[i].Clear();
            }
        }
    }

    /// <summary>
    /// Square grid of cells for one level, indexed [x, y] and 1&lt;&lt;offset cells per side.
    /// </summary>
    class UIGridLayer
    {
        private static List<GraphicInScreenSpace> EMPTY_GRAPHICS_LIST = new List<GraphicInScreenSpace>();
        UIGridCell[,] elements;
        int size;
        /// <summary>
        /// Set when any cell receives a graphic, so Clear can skip layers that were left untouched.
        /// </summary>
        bool filled;

        public UIGridLayer(int offset)
        {
            size = 1 << offset;
            elements = new UIGridCell[size, size];

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    elements[j, i] = new UIGridCell();
                }
            }
            filled = false;
        }

        public void Clear()
        {
            if (filled)
            {
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < size; k++)
                    {
                        elements[k, j].Clear();
                    }
                }
                filled = false;
            }
        }

        public void AddGraphics(GraphicInScreenSpace graphicInScreenSpace, int xMin, int yMin, int xMax, int yMax)
        {
            for (int i = yMin; i <= yMax; i++)
            {
                for (int j = xMin; j <= xMax; j++)
                {
                    // Cells outside the grid are skipped, so a box that runs off the screen is
                    // filed only in the cells it covers on it.
                    if (j >= 0 && j < size && i >= 0 && i < size)
                    {
                        elements[j, i].AddGraphics(graphicInScreenSpace);
                        filled = true;
                    }
                }
            }
        }

        public List<GraphicInScreenSpace> GetGraphics(float gridCellWidth, float gridCellHeight, Vector2 position)
        {
            // Example: with 480-pixel-wide cells, x = 1000 falls into column 2.
            var x = (int) Mathf.Floor(position.x / gridCellWidth);
            var y = (int) Mathf.Floor(position.y / gridCellHeight);
            if (x >= 0 && x < size && y >= 0 && y < size)
            {
                return elements[x, y].GetGraphics();
            }
            return EMPTY_GRAPHICS_LIST;
        }
    }

    class UIGridCell
    {
        /// <summary>
        /// Entries whose boxes overlap this cell, kept until the layer is cleared.
        /// </summary>
        List<GraphicInScreenSpace> graphicsList;
        bool filled;

        public UIGridCell()
        {
            graphicsList = new List<GraphicInScreenSpace>(100);
            filled = false;
        }

        public void Clear()
        {
            if (filled)
            {
                for (int i = 0; i < graphicsList.Count; i++)
                {
                    // A graphic spanning several cells is handed back once per cell; the inPool
                    // flag turns the later calls into no-ops.
                    GraphicInScreenSpace.BackToPool(graphicsList[i]);
                }
                graphicsList.Clear();
                filled = false;
            }
        }

        public void AddGraphics(GraphicInScreenSpace graphicInScreenSpace)
        {
            graphicsList.Add(graphicInScreenSpace);
            filled = true;
        }

        public List<GraphicInScreenSpace> GetGraphics()
        {
            return graphicsList;
        }
    }

    /// <summary>
    /// Pooled record of one graphic's projected geometry for the current pass.
    /// </summary>
    class GraphicInScreenSpace
    {
        public Rect rect;
        public bool renderModeScreenSpaceOverlay;
        public RectTransform rectTransform;
        public Vector3 position;
        public Vector3 forwardDirection;
        public Vector2[] cornerPointInScreenSpace;
        public Vector2[] edgeInScreen;
        public bool frontFaced;
        /// <summary>
        /// Guards against pushing the same instance onto the pool twice.
        /// </summary>
        private bool inPool;

        private static Stack<GraphicInScreenSpace> graphicInScreenSpacePool = new Stack<GraphicInScreenSpace>(1000);

        public GraphicInScreenSpace()
        {
            cornerPointInScreenSpace = new Vector2[4];
            edgeInScreen = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                cornerPointInScreenSpace[i] = new Vector2();
                edgeInScreen[i] = new Vector2();
            }
        }

        /// <summary>
        /// Reuses a pooled instance if there is one and allocates otherwise. Fields keep the values
        /// from their last use until the caller overwrites them.
        /// </summary>
        public static GraphicInScreenSpace GetGraphicInScreenSpaceFromPool()
        {
            if (graphicInScreenSpacePool.Count > 0)
            {
                var result = graphicInScreenSpacePool.Pop();
                result.inPool = false;
                return result;
            }
            else
            {
                var result = new GraphicInScreenSpace();
                result.inPool = false;
                return result;
            }
        }

        public static void BackToPool(GraphicInScreenSpace graphicInScreenSpace)
        {
            if (!graphicInScreenSpace.inPool)
            {
                graphicInScreenSpace.inPool = true;
                graphicInScreenSpacePool.Push(graphicInScreenSpace);
            }
        }
    }
}
