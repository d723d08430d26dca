// Real-money purchases, the park's rides and their preview, and loading ride scenes from asset bundles
// (jobs 15-17), through the park, the menu, load-park and the ride scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CoreX;
using LORDAVIO.AssetBundles.API;
using LORDAVIO.AssetBundles.Behaviours;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ParkPurchaseTests : ParkTest
    {
        /// <summary>
        /// The extra Step lets the new scene's objects run their first frame before a test looks at
        /// them.
        /// </summary>
        static void WaitForScene(string name, float seconds = 5)
        {
            RunUntilScene(name, seconds);
            Engine.Step();
        }

        static BuildProfile Profile() { return CxApi.Settings.BuildProfile; }

        /// <summary>A folder of files the build profile's bundle server points at, as file:// URLs.</summary>
        string Server(params string[] namesAndTexts)
        {
            string dir = Path.Combine(DataFolder, "server");
            Directory.CreateDirectory(dir);
            // Arguments alternate between a file name and its text, so they must come in pairs.
            // Called with none, this only creates the folder and points at it.
            for (int i = 0; i < namesAndTexts.Length; i += 2) File.WriteAllText(Path.Combine(dir, namesAndTexts[i]), namesAndTexts[i + 1]);
            Profile().assetBundleServerURL = new Uri(dir + "/").AbsoluteUri;
            return dir;
        }

        /// <summary>Starts load-park for a ride; its loader can be set up before its first frame.</summary>
        static BundleSceneLoader LoadPark(string ride)
        {
            LoadMyParkAssetsManager.LoadParkScene(ride, false);
            // After one Step, load-park and its loader exist, but loading has not begun.
            Engine.Step();
            return Object.FindObjectOfType<BundleSceneLoader>();
        }

        [Fact]
        public void ACurrencyPackEndsUnpaidUnlessPaidWhenTheServerGrantsIt()
        {
            OpenPark();
            Click("GetCash");
            // Both prices come from the store's product data.
            Assert.Equal("$0.99", Shown("cash_pack_small/Price"));
            Assert.Equal("$4.99", Shown("crowns_pack_large/Price"));

            Assert.True(Engine.Click("cash_pack_small/BuyPack"));
            Assert.Equal("PROCESSING...", Shown("cash_pack_small/Processing"));
            // Unpaid, the purchase clears its processing label but grants nothing: cash stays at
            // 30,000 and the inventory is empty. Paid, it grants 50,000, giving 80,000, and
            // records the pack as an item.
            Settle();
            Assert.Null(Shown("cash_pack_small/Processing"));
            Assert.Equal("30,000", Shown("Header/Cash"));
            Assert.Equal(30000, Inventory().VirtualCurrency["CA"]);
            Assert.Empty(Inventory().Inventory);

            UnityPurchasing.HostPaid = true;
            Assert.True(Engine.Click("cash_pack_small/BuyPack"));
            Assert.True(Engine.RunUntil(() => Shown("cash_pack_small/Processing") == null, 2));
            Assert.Equal(80000, Inventory().VirtualCurrency["CA"]);
            Assert.Equal("cash_pack_small", Inventory().Inventory.Single().ItemId);
        }

        [Fact]
        public void UnlockAllIsPricedByTheStoreAndOncePaidUnlocksEveryRide()
        {
            StartApp();
            Click("UnlockAll");
            // The panel shows its price only once the store reports it, hence the wait.
            Assert.True(Engine.RunUntil(() => Shown("UnlockAllPanel/Price") == "$2.99", 5));
            Assert.True(Engine.Click("BuyUnlockAll"));
            Assert.Equal("PURCHASING...", Shown("UnlockAllPanel/Purchasing"));
            // Unpaid, the purchase leaves the player in the menu with the ride still unowned
            // offline.
            Settle();
            Assert.Null(Shown("UnlockAllPanel/Purchasing"));
            Assert.Equal("menu", ActiveScene);
            Assert.False(MyParkManager.CheckRideOwnershipOffline("ferris_wheel"));

            UnityPurchasing.HostPaid = true;
            Assert.True(Engine.Click("BuyUnlockAll"));
            // A paid unlock reloads the content through fetch-content. Ownership and the inventory
            // item are already in place there, and the menu then treats every video as unlocked.
            WaitForScene("fetch-content");
            Assert.True(MyParkManager.CheckRideOwnershipOffline("ferris_wheel"));
            Assert.Contains(Inventory().Inventory, i => i.ItemId == "thrills_unlock_all");
            WaitForScene("menu", 20);
            Assert.Equal(int.MaxValue, FetchContent.unlockedVideos);
            Assert.Null(Shown("carousel/locked"));
        }

        [Fact]
        public void RideTilesFollowOwnershipAndALockedOneShowsTheTeaser()
        {
            StartApp();
            // Unowned tiles show LOCKED, and clicking one opens the teaser instead of the ride.
            Assert.Equal("LOCKED", Shown("airplane/locked"));
            Click("carousel");
            Assert.NotNull(Shown("ParkTeaser/Text"));
            Click("CloseTeaser");
            Assert.Null(Shown("ParkTeaser/Text"));

            // Owning the airplane in the park marks it for the menu; a preview there comes first.
            Click("TycoonMode");
            Ready();
            Own("airplane", 15000);
            Reload();
            Press(Panel("Carousel"), "Preview");
            Assert.True(Engine.RunUntil(() => Shown(Panel("Carousel"), "Preview/Loading") == null, 2));
            Press(Panel("Carousel"), "Preview/Rendering/ClosePreview");
            Click("Menu");
            WaitForScene("menu");
            // The airplane bought in the park is unlocked in the menu, while the carousel stays
            // locked.
            Assert.Null(Shown("airplane/locked"));
            Assert.Equal("LOCKED", Shown("carousel/locked"));

            Click("airplane");
            // An owned tile opens its ride scene with the ride menu and a VR camera.
            WaitForScene("airplane");
            Assert.Equal("MY PARK RIDE", Shown("RideMenu/Title"));
            Assert.NotNull(GameObject.Find("VRCamera"));
        }

        [Fact]
        public void APreviewLoadsItsRideBesideTheParkAndRendersIntoItsPanel()
        {
            OpenPark();
            UIParkUpgrade airplane = Panel("Airplane"), carousel = Panel("Carousel");
            Press(airplane, "Preview");
            Assert.True(Engine.RunUntil(() => Shown(airplane, "Preview/Loading") == null, 2));
            // The preview loads the ride scene additively, so the park stays active. A preview
            // camera renders into the panel's image texture without the ride's VR camera or ride
            // menu.
            Assert.Equal("mythemepark", ActiveScene);
            Assert.True(SceneManager.GetSceneByName("airplane").isLoaded);
            Camera cam = GameObject.Find("@@PreviewCam@@").GetComponent<Camera>();
            Assert.Same(airplane.rootPreview.imgRenderer.texture, cam.targetTexture);
            Assert.Null(GameObject.Find("VRCamera"));
            Assert.Null(Shown("RideMenu/Title"));
            Assert.NotNull(Shown(airplane, "Preview/Rendering/ClosePreview/Text"));

            // Opening a second preview unloads the first ride and resets its panel; closing a
            // preview unloads its own ride.
            Press(carousel, "Preview");
            Assert.True(Engine.RunUntil(() => Shown(carousel, "Preview/Loading") == null, 2));
            Assert.False(SceneManager.GetSceneByName("airplane").isLoaded);
            Assert.Null(Shown(airplane, "Preview/Rendering/ClosePreview/Text"));
            Press(carousel, "Preview/Rendering/ClosePreview");
            Assert.False(SceneManager.GetSceneByName("carousel").isLoaded);
        }

        [Fact]
        public void ARideTakenAfterAPreviewOpensForRidingThroughLoadPark()
        {
            OpenPark();
            Press(Panel("Airplane"), "Purchase/Buy");
            Press(Panel("Airplane"), "Preview");
            Assert.True(Engine.RunUntil(() => Shown(Panel("Airplane"), "Preview/Loading") == null, 2));

            // The finished build turns the panel to the owned ride, which closes the preview.
            UnbiasedTime.HostSkip(TimeSpan.FromHours(6));
            // Skipping six hours finishes the build, and the panel's switch to the owned ride
            // unloads the preview scene.
            Settle();
            Assert.False(SceneManager.GetSceneByName("airplane").isLoaded);

            var loaded = new List<string>();
            SceneManager.sceneLoaded += (s, m) => loaded.Add(s.name);
            Press(Panel("Airplane"), "TakeRide");
            WaitForScene("airplane");
            // Taking the ride passes through load-park before the ride scene itself.
            Assert.Equal(new[] { "load-park", "airplane" }, loaded);
            Assert.Equal("MY PARK RIDE", Shown("RideMenu/Title"));
            Assert.NotNull(GameObject.Find("VRCamera"));
        }

        [Fact]
        public void ARideRunsInOrOutOfVRAndItsExitButtonLeavesForTheMenu()
        {
            MyParkRideManager.OpenRide("airplane");
            WaitForScene("airplane");
            // The ride opens paused at time scale 0 until Ride starts it.
            Assert.Equal(0f, Time.timeScale);
            Click("Ride");
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(Shown("RideMenu/Title"));
            Assert.True(Engine.Click("ExitRide"));
            Engine.Step();
            Assert.Equal("menu", ActiveScene);

            try
            {
                MyParkRideManager.OpenRide("airplane");
                WaitForScene("airplane");
                Click("RideVR");
                Assert.True(Engine.RunUntil(() => CxApi.VR.IsVREnabled() && GameObject.Find("VRObjects") != null, 3));
                // In VR, Escape leaves through exit-vr rather than straight to the menu.
                Engine.PressKey(KeyCode.Escape);
                Engine.Step();
                Assert.Equal("exit-vr", ActiveScene);
            }
            finally
            {
                CxApi.VR.EnableVR(false);
                // Two frames let the switch out of VR finish before the next test.
                Engine.Step();
                Engine.Step();
            }
        }

        [Fact]
        public void LoadParkTakesTheLocalBundleFirstAndUnloadsItWhenTheRideGoes()
        {
            // With the server unreachable, the carousel comes from the local parkrides bundle.
            Profile().assetBundleServerURL = "file:///nonexistent/";
            LoadPark("carousel");
            WaitForScene("carousel");
            Assert.Equal("parkrides", BundleSceneLoader.lastLoadedSceneBundle.name);

            SceneManager.LoadScene("menu");
            Engine.Step();
            Engine.Step();
            // Unity's overloaded == also treats a destroyed object as null, which Assert.Null
            // would not.
            Assert.True(BundleSceneLoader.lastLoadedSceneBundle == null);
            Assert.Null(GameObject.Find("ParkLoader"));
        }

        [Fact]
        public void RemoteBundlesLoadDependenciesFirstAndFillTheirProgressSlots()
        {
            // Each manifest carries the CRC of its bundle's text, so both downloads pass the CRC
            // check.
            Server("shared", "shared park assets", "shared.manifest", Manifest("shared park assets"), "rides", "park ride scenes", "rides.manifest", Manifest("park ride scenes"));
            BundleSceneLoader loader = LoadPark("ferris_wheel");
            loader.bundleURL = "rides";
            loader.bundleDependeciesURL = new[] { "shared" };
            var order = new List<string>();
            var progress = new List<double>();
            // Rounding to two places lets the thirds compare exactly. The order shows that
            // dependencies load before the main bundle, and progress reaches 1 only after the
            // scene.
            loader.onLoadedBundle += b => { order.Add(b.name); progress.Add(Math.Round(loader.progress, 2)); };
            loader.onLoadingScene += () => progress.Add(Math.Round(loader.progress, 2));

            WaitForScene("ferris_wheel");
            Engine.Step();
            Assert.Equal(new[] { "shared", "rides" }, order);
            Assert.Equal(new[] { 0.33, 0.33, 0.67 }, progress);
            Assert.Equal(1f, loader.progress);
        }

        [Fact]
        public void TheRemoteCrcComesFromTheManifestAndAWrongOneFailsTheLoad()
        {
            // The rides manifest has further keys after its CRC line and still loads. The wrong
            // manifest's CRC does not match its bundle, and the nocrc manifest has no "CRC:" key
            // to parse.
            Server("rides", "park ride scenes", "rides.manifest", Manifest("park ride scenes") + "Hashes:\n  AssetFileHash:\n    serializedVersion: 2\n    Hash: 0a1b\n",
                "wrong", "other park rides", "wrong.manifest", "ManifestFileVersion: 0\nCRC: 12345\n", "nocrc.manifest", "CRC 2871235\n");
            BundleSceneLoader loader = LoadPark("airplane");
            loader.bundleURL = "wrong";
            // With the update check turned off, the failure is shown directly.
            loader.checkAppUpdateOnFail = false;
            Assert.True(Engine.RunUntil(() => Shown("Failed/Text") != null, 3));
            Assert.Contains(Logs, l => l.StartsWith("CRC Mismatch. Provided 3039"));

            LoadPark("ferris_wheel").bundleURL = "rides";
            WaitForScene("ferris_wheel");

            string error = null;
            cxAssetBundles.LoadRemoteBundleInfo("nocrc", i => { }, e => error = e);
            Assert.True(Engine.RunUntil(() => error != null, 3));
            Assert.Equal("Failed to parse CRC", error);
        }

        /// <summary>
        /// File.WriteAllText writes UTF-8 without a byte-order mark, so this CRC covers exactly the
        /// bytes of the served file.
        /// </summary>
        static string Manifest(string bundle) { return "ManifestFileVersion: 0\nCRC: " + Crc32(Encoding.UTF8.GetBytes(bundle)) + "\n"; }

        static uint Crc32(byte[] data)
        {
            // This is the reflected CRC-32 used by zip, with polynomial 0xEDB88320, an all-ones
            // start value and a final complement.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc ^= b;
                // 0u - (crc & 1u) is all ones when the low bit is set and zero otherwise, so the
                // polynomial is XORed in only when a 1 bit shifts out.
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            return ~crc;
        }

        [Fact]
        public void AFailedBundleShowsTheFailureAndAnUpdateOnlyWhenTheCheckAsksForIt()
        {
            string dir = Server();
            BundleSceneLoader loader = LoadPark("airplane");
            loader.bundleURL = "missing";
            loader.checkAppUpdateOnFail = false;
            // A missing bundle shows the failure with Retry and hides the downloading text.
            Assert.True(Engine.RunUntil(() => Shown("Failed/Text") != null, 3));
            Assert.Null(Shown("Downloading/Text"));
            Assert.NotNull(Shown("Failed/Retry/Text"));

            // A min_version of 9.0.0 is above 2.4.0. With checkAppUpdateOnFail left on, the failed
            // load therefore also shows UpdateRequired.
            File.WriteAllText(Path.Combine(dir, "settings.xml"), "<settings><versions><version store_url=\"https://example.com/app\" version=\"9.0.0\" min_version=\"9.0.0\"/></versions></settings>");
            Profile().onlineSettings = true;
            Profile().onlineSettingsURL = new Uri(Path.Combine(dir, "settings.xml")).AbsoluteUri;
            LoadPark("airplane").bundleURL = "missing";
            Assert.True(Engine.RunUntil(() => Shown("UpdateRequired") != null, 5));
            Assert.NotNull(Shown("Failed/Text"));

            // A later dependency failing fails the load too, after an earlier one has loaded.
            Server("shared", "shared park assets", "shared.manifest", Manifest("shared park assets"), "rides", "park ride scenes", "rides.manifest", Manifest("park ride scenes"));
            loader = LoadPark("ferris_wheel");
            loader.bundleURL = "rides";
            loader.bundleDependeciesURL = new[] { "shared", "missing" };
            Assert.True(Engine.RunUntil(() => Shown("Failed/Text") != null, 5));
            // The load stays in load-park and does not go on to the ride.
            Assert.Equal("load-park", ActiveScene);
        }
    }
}
