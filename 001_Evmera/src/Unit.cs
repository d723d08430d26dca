/*
 * Drives one ad quad from request to release. Awake builds the mesh, the material and a hidden
 * play-button child; OnEnable hides the quad and registers it with UnitsManager, whose answer
 * comes back through Activate or LeavePending. Activate records adId and adType, which gate
 * OnClick, OnWebViewEvent and ReleaseAd; ReleaseAd clears adId again so a later LeavePending can
 * show the placeholder. HTML ads own a WebViewTexture that Update pumps each frame and ReleaseAd
 * destroys.
 */
using Evmera.Checks;
using Evmera.Communication;
using Evmera.Utility;
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// An ad unit in a scene. It asks the server for an ad of its configuration, shows it and has
    /// its views checked and its clicks reported. It stays hidden until its ad is ready, or shows
    /// the placeholder of its ratio when none comes.
    /// </summary>
    public sealed class Unit : MonoBehaviour
    {
        private const string PLAY_BUTTON_NAME = "PlayButton";
        private const string VIDEO_VIEWED_EVENT = "video-viewed";
        private const string CLOSE_EVENT = "close";
        private const string INSTALL_EVENT = "install";

        /// <summary>
        /// OnClick indexes tagsIndexies by AdTag.unitType, and Activate and Placeholder pick sizes
        /// and textures from ratio.
        /// </summary>
        public UnitConfiguration configuration;

        private MeshRenderer meshRenderer;
        private Material material;
        private GameObject playButton;
        /// <summary>
        /// Set only for HTML ads and destroyed in ReleaseAd.
        /// </summary>
        private WebViewTexture webView;
        /// <summary>
        /// Null while no ad is shown; OnClick, OnWebViewEvent, LeavePending and ReleaseAd all test
        /// it first.
        /// </summary>
        private string adId;
        private AdType adType;

        private void Awake()
        {
            Mesh mesh = CreateMesh();
            // One mesh serves both the unit and its play button.
            GetOrAdd<MeshFilter>(gameObject).sharedMesh = mesh;
            meshRenderer = GetOrAdd<MeshRenderer>(gameObject);
            // Each unit gets its own material, since Activate sets its mainTexture per unit.
            material = new Material(AssetsManager.GetAsset<Shader>(Constants.Unit.UNIT_SHADER_PATH));
            meshRenderer.material = material;

            playButton = new GameObject(PLAY_BUTTON_NAME);
            playButton.transform.SetParent(transform, false);
            // The button shares the unit's mesh and shader, so only its texture and this z shift
            // set it apart from the quad.
            playButton.transform.localPosition = new Vector3(0, 0, Constants.UnitMesh.Z_OFFSET);
            playButton.AddComponent<MeshFilter>().sharedMesh = mesh;
            Material playMaterial = new Material(material.shader);
            playMaterial.mainTexture = AssetsManager.GetAsset<Texture2D>(Constants.Unit.PLAY_BUTTON_PATH);
            playButton.AddComponent<MeshRenderer>().material = playMaterial;
            playButton.SetActive(false);
        }

        private void OnEnable()
        {
            // The quad stays invisible until Activate or LeavePending enables the renderer.
            meshRenderer.enabled = false;
            UnitsManager.Register(this);
            ChecksManager.Activate();
        }

        private void OnDisable()
        {
            // Drops any queued or under-way request, then the shown ad; the activation count stays
            // until OnDestroy.
            UnitsManager.Unregister(this);
            ReleaseAd();
        }

        private void OnDestroy()
        {
            UnitsManager.Forget(this);
        }

        private void Update()
        {
            if (webView != null)
            {
                // Update sends the current event id to the platform view, then Render refreshes
                // webView.texture, which Activate set as the material's texture.
                webView.Update();
                webView.Render();
            }
        }

        /// <summary>
        /// Reports a click on the unit; the game wires it to its pointer or gaze click. A click far
        /// off the view direction does not count.
        /// </summary>
        public void OnClick()
        {
            // Only a shown ad on a unit whose unitType tag is Clickable reports clicks.
            if (adId == null || configuration.tagsIndexies[(int)AdTag.unitType] != (int)UnitType.Clickable)
                return;
            Transform view = Camera.main.transform;
            // Vector3.Angle gives the degrees between the camera's forward and the line to the
            // unit's centre; a unit straight ahead gives 0.
            if (Vector3.Angle(view.forward, transform.position - view.position) > Constants.Unit.MAX_ANGLE_FOR_CLICK)
                return;

            switch (adType)
            {
                // Video and application ads report the click and then open their landing page on
                // the host; other ad types only report it.
                case AdType.Video:
                    CommunicationManager.PostVideoClickImpression(adId);
                    OpenPage(Constants.CommunicationManager.VIDEO_PAGE_URL_TEMPLATE);
                    break;
                case AdType.Application:
                    CommunicationManager.PostImageClickImpression(adId);
                    OpenPage(Constants.CommunicationManager.APPLICATION_PAGE_URL_TEMPLATE);
                    break;
                default:
                    CommunicationManager.PostImageClickImpression(adId);
                    break;
            }
        }

        /// <summary>
        /// Page events of the platform's web view, sent to this object by name as
        /// "soltetra://event".
        /// </summary>
        public void OnWebViewEvent(string url)
        {
            string scheme = Constants.WebViewController.WEB_VIEW_URI_EVENT_SCHEME;
            if (adId == null || url == null || !url.StartsWith(scheme))
                return;

            // What follows the scheme names the event; any other name is ignored.
            switch (url.Substring(scheme.Length))
            {
                case VIDEO_VIEWED_EVENT:
                    CommunicationManager.PostVideoImpression(adId);
                    break;
                case CLOSE_EVENT:
                    // The same close event counts as a video close for video ads and as a web-view
                    // close for the rest.
                    if (adType == AdType.Video)
                        CommunicationManager.PostVideoCloseClickImpression(adId);
                    else
                        CommunicationManager.PostWebViewCloseClickImpression(adId);
                    break;
                case INSTALL_EVENT:
                    CommunicationManager.PostWebViewInstallClickImpression(adId);
                    break;
            }
        }

        /// <summary>
        /// Shows the ad and subscribes it to the checks. A failure leaves the pending state.
        /// </summary>
        internal void Activate(bool success, string id, ResourceData data)
        {
            // An answer arriving after the unit was disabled is not shown; its ad is deactivated
            // on the server at once.
            if (success && !isActiveAndEnabled)
            {
                UnitsManager.Deactivate(id);
                return;
            }
            if (!success)
            {
                // LeavePending keeps an ad already shown, so a failed re-request leaves it in
                // place.
                LeavePending();
                return;
            }

            adId = id;
            adType = data.type;
            if (data.contentType == ContentType.Html)
            {
                // The web view's pixel size comes from the unit's ratio.
                Vector2 size = Constants.UnitHtmlBehaviour.GetSize(configuration.ratio);
                webView = WebViewTexture.Create(id, gameObject.name, (int)size.x, (int)size.y);
                webView.LoadHTML(data.markup, id);
                // The empty web view of unsupported platforms has a null texture, so the
                // placeholder shows instead.
                material.mainTexture = webView.texture != null ? webView.texture : Placeholder();
            }
            else
            {
                material.mainTexture = data.texture;
            }

            if (adType == AdType.Video)
            {
                // The x scale undoes the unit's aspect so the button stays square: with scale 0.5
                // and lossyScale (2, 1, 1) it becomes (0.25, 0.5, 1), which is 0.5 by 0.5 in the
                // world.
                float scale = Constants.Unit.SCALE_OF_PLAY_BUTTON;
                Vector3 unitScale = transform.lossyScale;
                playButton.transform.localScale = new Vector3(scale * unitScale.y / unitScale.x, scale, 1);
            }
            playButton.SetActive(adType == AdType.Video);
            meshRenderer.enabled = true;

            // The checks get the ad id with the object and material it is drawn with; ReleaseAd
            // undoes both subscriptions under the same id.
            TargetsManager.Subscribe(adId, gameObject, material);
            ResultsManager.Subscribe(adId);
        }

        /// <summary>
        /// Shows the placeholder when no ad is shown.
        /// </summary>
        internal void LeavePending()
        {
            // A shown ad is never replaced by the placeholder.
            if (adId != null)
                return;
            material.mainTexture = Placeholder();
            playButton.SetActive(false);
            meshRenderer.enabled = true;
        }

        /// <summary>
        /// Takes the current ad off the checks and deactivates it on the server.
        /// </summary>
        internal void ReleaseAd()
        {
            if (adId == null)
                return;
            // The ad leaves the checks before the server hears it is gone.
            TargetsManager.Unsubscribe(adId);
            ResultsManager.Unsubscribe(adId);
            UnitsManager.Deactivate(adId);
            if (webView != null)
            {
                webView.Destroy();
                webView = null;
            }
            // Clearing the id makes a second call do nothing and lets LeavePending show the
            // placeholder again.
            adId = null;
        }

        private void OpenPage(string template)
        {
            // The page template takes the ad id as {0} and the session token as {1}; the result
            // fills the host template.
            string page = string.Format(template, adId, Session.AccessToken);
            Application.OpenURL(string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, page));
        }

        private Texture2D Placeholder()
        {
            switch (configuration.ratio)
            {
                case Ratio.Box:
                    return AssetsManager.GetAsset<Texture2D>(Constants.UnitMode.BOX_TEXTURE);
                case Ratio.Portrait:
                    return AssetsManager.GetAsset<Texture2D>(Constants.UnitMode.PORTRAIT_TEXTURE);
                // Any ratio other than Box and Portrait uses the landscape texture.
                default:
                    return AssetsManager.GetAsset<Texture2D>(Constants.UnitMode.LANDSCAPE_TEXTURE);
            }
        }

        private static T GetOrAdd<T>(GameObject target) where T : Component
        {
            T component = target.GetComponent<T>();
            // A filter or renderer already on the object is kept rather than doubled.
            return component != null ? component : target.AddComponent<T>();
        }

        /// <summary>
        /// A unit quad (-0.5..0.5) as a grid of 11 by 11 vertices, index row * 11 + column from the
        /// bottom left, facing -z. The checks read their points from this layout.
        /// </summary>
        internal static Mesh CreateMesh()
        {
            int side = Constants.UnitMesh.VERTEX_SIZE;
            var vertices = new Vector3[Constants.UnitMesh.PER_SIDE_VERTEX_COUNT];
            var uv = new Vector2[vertices.Length];
            for (int row = 0; row < side; row++)
            {
                for (int column = 0; column < side; column++)
                {
                    int i = row * side + column;
                    // uv steps from 0 by EDGE_LENGTH, and subtracting MID_OFFSET centres the
                    // vertex on the origin, matching uv 0..1 to the summary's -0.5..0.5.
                    uv[i] = new Vector2(column * Constants.UnitMesh.EDGE_LENGTH, row * Constants.UnitMesh.EDGE_LENGTH);
                    vertices[i] = new Vector3(uv[i].x - Constants.UnitMesh.MID_OFFSET, uv[i].y - Constants.UnitMesh.MID_OFFSET, 0);
                }
            }

            int squares = Constants.UnitMesh.SIZE;
            // Each square between four neighbouring vertices becomes two triangles of three
            // indices each.
            var triangles = new int[squares * squares * Constants.UnitMesh.SQUARE_VERTS_COUNT];
            int t = 0;
            for (int row = 0; row < squares; row++)
            {
                for (int column = 0; column < squares; column++)
                {
                    // A square starts at its bottom-left vertex: with 11 per side, row 1, column 2
                    // gives i = 13 and triangles 13, 24, 14 and 14, 24, 25.
                    int i = row * side + column;
                    // Clockwise as seen from -z.
                    triangles[t++] = i;
                    triangles[t++] = i + side;
                    triangles[t++] = i + 1;
                    triangles[t++] = i + 1;
                    triangles[t++] = i + side;
                    triangles[t++] = i + side + 1;
                }
            }

            Mesh mesh = new Mesh();
            mesh.name = Constants.UnitMesh.UNIT_MESH_NAME;
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            // Normals are derived from the triangle winding, and the bounds are refitted to the
            // new vertices for culling.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
