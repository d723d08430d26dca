// Rules of the viewability checks and the results they feed (issue 11), driven on the SDK's own
// check and results classes with a signed-in session.
using System.Linq;
using Evmera;
using Evmera.Checks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the overlap checks and the results manager directly, with no scene loaded. Each test
    /// calls Start first to get a camera and an active session.
    /// </summary>
    public class EvmeraChecksTests : EvmeraTest
    {
        /// <summary>
        /// Set by Start. Every check is created for this camera, and ProjectedArea projects through
        /// it, so both need Start to have run first.
        /// </summary>
        Camera camera;

        /// <summary>
        /// Writes settings for the given mode in the release environment and adds a camera tagged
        /// MainCamera. It then activates the session and waits up to 5 s for it, throwing
        /// TimeoutException if it is not reached. The mode decides which check OverlapCheck.Create
        /// returns, AR or VR, as the tests assert.
        /// </summary>
        void Start(SDKMode mode = SDKMode.AR)
        {
            WriteSettings(mode, Evmera.Environment.RELEASE, Server.Key("release"), Server.Key("sandbox"));
            camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Session.Activate();
            RunUntil(() => Session.IsActive, 5f);
        }

        /// <summary>
        /// Builds an object at the given position, turned by yaw degrees about the y axis. It
        /// carries the mesh from Unit.CreateMesh and a material with a 300 by 250 texture, wrapped
        /// as a target under the given id.
        /// </summary>
        static TargetsManager.Target Target(string id, Vector3 position, float yaw = 0f)
        {
            var go = new GameObject(id);
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            go.AddComponent<MeshFilter>().sharedMesh = Unit.CreateMesh();
            var material = new Material(Shader.Find("ad")) { mainTexture = new Texture2D(300, 250) };
            go.AddComponent<MeshRenderer>().material = material;
            return new TargetsManager.Target(id, go, material);
        }

        /// <summary>
        /// Runs the check's three steps in the order they must go: BeforeExecute with the targets,
        /// then Execute, then GetResults. The tests read the results in the same order as the
        /// targets passed in.
        /// </summary>
        static OverlapResults[] Check(OverlapCheck check, params TargetsManager.Target[] targets)
        {
            check.BeforeExecute(targets);
            check.Execute();
            return check.GetResults();
        }

        /// <summary>The viewport area of the target's quad, from its four projected corners.</summary>
        float ProjectedArea(TargetsManager.Target target)
        {
            // Takes the quad's corners at ±0.5 in local x and y to world space, then to viewport
            // coordinates. The area is therefore a fraction of the whole view, with 1 for the full
            // screen.
            Vector3[] p = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(-0.5f, 0.5f) }
                .Select(c => camera.WorldToViewportPoint(target.renderer.transform.TransformPoint(c))).ToArray();
            float twice = 0f;
            // Shoelace formula: the summed cross products of consecutive corners give twice the
            // signed area, and the absolute value drops the winding. For example, corners at 0.4
            // and 0.6 on both axes give 0.08, so the area is 0.04.
            for (int i = 0; i < 4; i++) twice += p[i].x * p[(i + 1) % 4].y - p[(i + 1) % 4].x * p[i].y;
            return Mathf.Abs(twice) / 2f;
        }

        /// <summary>The viewing-angle factor with upper bound 1 and angle span 0.8.</summary>
        static float ViewingFactor(float degrees)
        {
            // Equals 1 at 0°. At 60°, cos is 0.5, so 1 − 0.5 / 0.8 = 0.375. At 85°, cos is about
            // 0.087, so 1 − 0.913 / 0.8 is negative and clamps to 0.
            return Mathf.Clamp01(1f - (1f - Mathf.Cos(degrees * Mathf.Deg2Rad)) / 0.8f);
        }

        /// <summary>
        /// Checks that the AR check's visibility factor is the quad's viewport area times the
        /// viewing-angle factor, and that a small area raises the duration factor above 1.
        /// </summary>
        [Fact]
        public void ArOverlapWeighsAreaByViewingAngleAndSetsTheDurationFactor()
        {
            Start();
            var check = OverlapCheck.Create(camera);
            Assert.IsType<OverlapCheckAR>(check);
            // The same quad at twice the distance covers about a quarter of the viewport area.
            TargetsManager.Target near = Target("near", new Vector3(0f, 0f, 2f)), far = Target("far", new Vector3(0f, 0f, 4f));
            TargetsManager.Target turned = Target("turned", new Vector3(0f, 0f, 2f), 60f), away = Target("away", new Vector3(0f, 0f, 2f), 85f);

            // Each target is checked on its own, so none can hide another.
            OverlapResults full = Check(check, near)[0], small = Check(check, far)[0], angled = Check(check, turned)[0];
            Assert.Equal(ProjectedArea(near), full.visibilityFactor, 3);
            Assert.Equal(1f, full.durationFactor);
            // Between the minimum (0.01) and maximum (0.05) overlap the factor rises to 1 + (4 - 2) / 2 at the minimum.
            Assert.Equal(ProjectedArea(far), small.visibilityFactor, 3);
            // The duration factor falls linearly from 2 at 0.01 coverage to 1 at 0.05. For
            // example, coverage 0.03 gives 1 + (1 − 0.02 / 0.04) = 1.5.
            Assert.Equal(1f + (1f - (small.visibilityFactor - 0.01f) / 0.04f), small.durationFactor, 3);
            // At 60°, ViewingFactor gives 0.375, so the area counted is 37.5% of the projected
            // one.
            Assert.Equal(ProjectedArea(turned) * ViewingFactor(60f), angled.visibilityFactor, 3);
            // At 85°, the viewing factor clamps to 0, so the ad turned nearly edge-on is expected
            // not to be visible.
            Assert.False(Check(check, away)[0].isVisible);

            // An ad on the floor under the camera: only its front row of check points is in view, not the rows behind.
            TargetsManager.Target floor = Target("floor", new Vector3(0f, -0.5f, 0f));
            // The −90° pitch lays the quad flat, and the next line stretches it to 5 by 10 units,
            // so most of it lies beyond the view.
            floor.renderer.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            floor.renderer.transform.localScale = new Vector3(5f, 10f, 1f);
            Assert.False(Check(check, floor)[0].isVisible);
        }

        /// <summary>
        /// Checks that in VR the expected factor is the projected area times (2.3 − 0.034 × yaw) /
        /// π. That product is multiplied by the cosine of the angle to the nearest check point once
        /// that angle passes 20°.
        /// </summary>
        [Fact]
        public void VrOverlapEstimatesTheSolidAngleAndWeighsTheIncidence()
        {
            Start(SDKMode.VR);
            var check = OverlapCheck.Create(camera);
            Assert.IsType<OverlapCheckVR>(check);
            TargetsManager.Target target = Target("ad", new Vector3(0f, 0f, 4f));
            // A 3 by 3 grid of points 0.2 apart on the target's plane at z 4, listed row by row.
            // Indexes 0, 2, 6 and 8 are the corners and 4 is the centre.
            Vector3[] points = new[] { -0.2f, 0f, 0.2f }.SelectMany(y => new[] { -0.2f, 0f, 0.2f }.Select(x => new Vector3(x, y, 4f))).ToArray();

            foreach (float yaw in new[] { 0f, 10f, 23f })
            {
                camera.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
                // The points are measured from the origin, where the camera sits, so each one is
                // also a direction from the camera.
                float nearest = new[] { 0, 2, 4, 6, 8 }.Min(i => Vector3.Angle(camera.transform.forward, points[i]));
                // At yaw 10, the nearest right-hand corner is about 7.6° off, so the factor stays
                // 1. At yaw 23, it is about 20.4° off, so the cosine (about 0.94) applies.
                float incidence = nearest > 20f ? Mathf.Cos(nearest * Mathf.Deg2Rad) : 1f;
                // The solid-angle term is 2.3 / π ≈ 0.732 at yaw 0 and (2.3 − 0.782) / π ≈ 0.483
                // at yaw 23.
                float expected = ProjectedArea(target) * (2.3f - 0.034f * yaw) / Mathf.PI * incidence;
                OverlapResults result = Check(check, target)[0];
                Assert.True(result.isVisible);
                Assert.Equal(expected, result.visibilityFactor, 3);
            }
        }

        /// <summary>
        /// Checks that an enabled graphic in front of the ad blocks it, on a screen-space overlay
        /// canvas and on a world-space canvas alike, while a graphic on a layer the camera does not
        /// render never blocks.
        /// </summary>
        [Fact]
        public void PointsBehindUiDoNotCountOnOverlayAndWorldCanvases()
        {
            Start();
            // Centred at pixel (960, 540) and 800 by 600 pixels, so it covers the middle of the
            // screen, where the ad at z 2 appears.
            Image overlay = Graphic<Image>(RenderMode.ScreenSpaceOverlay, new Vector3(960f, 540f, 0f), new Vector2(800f, 600f));
            Image front = Graphic<Image>(RenderMode.WorldSpace, new Vector3(0f, 0f, 1f), new Vector2(2f, 2f));
            Image culled = Graphic<Image>(RenderMode.WorldSpace, new Vector3(0f, 0f, 1f), new Vector2(2f, 2f));
            culled.gameObject.layer = 5;
            camera.cullingMask = ~(1 << 5);
            var check = OverlapCheck.Create(camera);
            TargetsManager.Target target = Target("ad", new Vector3(0f, 0f, 2f));

            // The null pass disables both overlay and front; it is the only pass in which the ad
            // is expected to be visible.
            foreach (Image shown in new[] { overlay, front, null })
            {
                overlay.enabled = shown == overlay;
                front.enabled = shown == front;
                Assert.Equal(shown == null, Check(check, target)[0].isVisible);
            }
            front.enabled = true;
            // At z 3, the graphic is behind the ad at z 2, so even when enabled it no longer
            // blocks the ad.
            front.transform.position = new Vector3(0f, 0f, 3f);
            Assert.True(Check(check, target)[0].isVisible);
        }

        /// <summary>
        /// Gives each graphic a canvas of its own in the given render mode. Passing false to
        /// SetParent keeps local values, after which the world position is set. sizeDelta sets the
        /// size in the canvas's own units.
        /// </summary>
        static T Graphic<T>(RenderMode mode, Vector3 position, Vector2 size) where T : Graphic
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            canvas.renderMode = mode;
            T graphic = new GameObject("Graphic").AddComponent<T>();
            graphic.transform.SetParent(canvas.transform, false);
            graphic.transform.position = position;
            graphic.rectTransform.sizeDelta = size;
            return graphic;
        }

        /// <summary>
        /// Checks that the grid files each graphic under one layer, chosen by its size, and under
        /// every cell of that layer it covers.
        /// </summary>
        [Fact]
        public void TheUiGridKeepsEachGraphicInTheLayerOfItsSizeAndTheCellsItTouches()
        {
            Start();
            Image large = Graphic<Image>(RenderMode.ScreenSpaceOverlay, new Vector3(960f, 540f, 0f), new Vector2(1200f, 800f));
            Image small = Graphic<Image>(RenderMode.ScreenSpaceOverlay, new Vector3(150f, 60f, 0f), new Vector2(100f, 50f));
            Image culled = Graphic<Image>(RenderMode.ScreenSpaceOverlay, new Vector3(600f, 60f, 0f), new Vector2(100f, 50f));
            culled.gameObject.layer = 5;
            camera.cullingMask = ~(1 << 5);
            var grid = new UIGrid(5);
            // PrepareGrid fills the grid from all canvases seen through the camera. GetGraphics is
            // only called after it.
            grid.PrepareGrid(FindCanvases(), camera);

            // The 1200 by 800 graphic is the only one filed in layer 0 at the screen centre.
            Assert.Same(large.rectTransform, grid.GetGraphics(0, new Vector2(960f, 540f)).Single().rectTransform);
            // Layer 4 has cells of 120 by 67.5 pixels; the small graphic spans x 100..200 and y 35..85.
            foreach (Vector2 cell in new[] { new Vector2(110f, 40f), new Vector2(190f, 80f) })
                Assert.Same(small.rectTransform, grid.GetGraphics(4, cell).Single().rectTransform);
            // x 250 lies in column 2, past the graphic's right edge at 200.
            Assert.Empty(grid.GetGraphics(4, new Vector2(250f, 40f)));
            // This is where the culled graphic sits; its layer is left out of the camera's culling
            // mask, so the grid does not hold it.
            Assert.Empty(grid.GetGraphics(4, new Vector2(600f, 60f)));
            // The small graphic lies under this point but is filed only in its own layer, not in
            // layer 0.
            Assert.DoesNotContain(grid.GetGraphics(0, new Vector2(150f, 60f)), g => g.rectTransform == small.rectTransform);
        }

        static Canvas[] FindCanvases() { return Object.FindObjectsOfType<Canvas>(); }

        /// <summary>
        /// Checks that, when several targets are passed together, a nearer unit in front hides a
        /// farther one.
        /// </summary>
        [Fact]
        public void TheNearerUnitHidesTheFartherOneBehindIt()
        {
            Start();
            var check = OverlapCheck.Create(camera);
            TargetsManager.Target far = Target("far", new Vector3(0f, 0f, 5f)), near = Target("near", new Vector3(0f, 0f, 2f));

            // With far at z 5 straight behind near at z 2, only near is visible. Results follow
            // the order far, near.
            Assert.Equal(new[] { false, true }, Check(check, far, near).Select(r => r.isVisible));
            // Moving far 2 units to the right takes it out from behind near.
            far.renderer.transform.position = new Vector3(2f, 0f, 5f);
            Assert.Equal(new[] { true, true }, Check(check, far, near).Select(r => r.isVisible));
            // The farther unit's check points off the screen's right edge don't reach the nearer one at its lower left.
            far.renderer.transform.position = new Vector3(2.8f, 0f, 3f);
            far.renderer.transform.localScale = new Vector3(2f, 2f, 1f);
            // Moves near to the lower left at z 2, so the two no longer overlap on screen.
            near.renderer.transform.position = new Vector3(-1f, -0.5f, 2f);
            Assert.Equal(new[] { true, true }, Check(check, far, near).Select(r => r.isVisible));
        }

        /// <summary>
        /// An overlap result that passed, with the given coverage and duration factor.
        /// </summary>
        static OverlapResults Seen(float visibility, float durationFactor = 1f)
        {
            return new OverlapResults { isVisible = true, visibilityFactor = visibility, durationFactor = durationFactor };
        }

        /// <summary>
        /// Checks when an impression is sent, that it is sent only once, and the summary totals
        /// sent after Unsubscribe.
        /// </summary>
        [Fact]
        public void AnImpressionComesOnceOnTheFirstViewPastItsDurationAndTheSummaryTotalsTheViews()
        {
            Start();
            new GameObject("Events").AddComponent<MonoBehaviourEventsHandler>();
            ResultsManager.Subscribe("ad");
            Engine.Step();

            // Duration factor 2 halves the time counted: 8 checks of 0.25 s make 1 s, not more than the 1 s needed.
            for (int i = 0; i < 8; i++) Assert.True(ResultsManager.Add("ad", Seen(0.3f, 2f), 0.25f));
            Engine.Step();
            Assert.Empty(Impressions());
            // The ninth check passes the 1 s needed, so the impression goes out. fovCoverage is
            // the mean coverage of the 9 checks, (8 × 0.3 + 0.5) / 9 ≈ 0.3222, times 10000, giving
            // 3222.
            ResultsManager.Add("ad", Seen(0.5f, 2f), 0.25f);
            Engine.Step();
            JObject impression = Impressions().Single();
            Assert.Equal(3222, (long)impression["fovCoverage"]);

            // A failed check closes the segment; the next view earns no second impression.
            Assert.False(ResultsManager.Add("ad", new VisibilityResults(), 0.1f));
            Assert.False(ResultsManager.Add("ad", new OverlapResults(), 0.25f));
            // Six more seen checks, worth 1.5 s at duration factor 1, open a new segment but
            // produce no second impression.
            for (int i = 0; i < 6; i++) ResultsManager.Add("ad", Seen(0.3f), 0.25f);
            Assert.False(ResultsManager.Add("unknown", Seen(0.3f), 0.25f));
            // After unsubscribing, two steps are run so that the summary is sent.
            ResultsManager.Unsubscribe("ad");
            Engine.Step();
            Engine.Step();

            Assert.Single(Impressions());
            JToken summary = Bodies("api/postImpressionSummary").Single()["impressions"].Single();
            // The first segment counts 9 × 0.25 s / 2 = 1.125 s, and the second counts 6 × 0.25 s
            // = 1.5 s, both in milliseconds.
            Assert.Equal(1125 + 1500, (long)summary["totalViewTime"]);
            Assert.Equal(9 * 1000 / 30, (long)summary["lengthOfRegisteredViewSegment"]);
            // The average runs over all 15 seen checks: (14 × 0.3 + 0.5) / 15 ≈ 0.3133, giving
            // 3133.
            Assert.Equal((int)((0.3f * 14 + 0.5f) / 15 * 10000), (int)summary["averageFOV"]);
            // The highest coverage seen, 0.5, scaled by 10000.
            Assert.Equal(5000, (int)summary["maxFOV"]);
            Assert.Equal(1, (int)summary["bounceBack"]);
        }

        /// <summary>
        /// Checks that a segment opened by a visibility check still produces an impression, and
        /// that the check's light condition goes into it.
        /// </summary>
        [Fact]
        public void ASegmentThatOpensWithAVisibilityCheckCountsItsTimeFromTheFirstOverlapCheck()
        {
            Start();
            new GameObject("Events").AddComponent<MonoBehaviourEventsHandler>();
            ResultsManager.Subscribe("opened");
            Engine.Step();

            // A visibility check with points counted passes and returns true.
            Assert.True(ResultsManager.Add("opened", new VisibilityResults { visiblePointsCount = 5, grayscaleDifferenceSum = 2.5f }, 0.1f));
            // Five overlap checks of 0.25 s make 1.25 s, past the 1 s needed for an impression.
            for (int i = 0; i < 5; i++) ResultsManager.Add("opened", Seen(0.3f), 0.25f);
            Engine.Step();
            // The grayscale difference sum over the visible points, 2.5 / 5 = 0.5, times 10000.
            Assert.Equal(5000, (int)Impressions().Single()["lightCondition"]);
        }
    }
}
