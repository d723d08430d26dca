// Scenes of the park's rides (jobs 16-17): load-park, which loads a ride from the park rides bundle, the ride
// scenes named by the park's ride ids, and the menu's offline ride tiles.
using CoreX;
using LORDAVIO.AssetBundles.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    static class ParkRideScenes
    {
        static readonly string[,] Rides = { { "airplane", "AIRPLANE" }, { "carousel", "CAROUSEL" }, { "ferris_wheel", "FERRIS WHEEL" } };

        [Scene("load-park")]
        static void LoadPark()
        {
            Build.Camera();
            Transform canvas = Build.Canvas().transform;
            var manager = Build.Add<LoadMyParkAssetsManager>("LoadPark");
            manager.rootDownloading = Build.UI("Downloading", canvas);
            Build.Text("Text", manager.rootDownloading.transform, "DOWNLOADING THE RIDE...");

            // The park's ride scenes come in one bundle, from StreamingAssets or else from the build
            // profile's bundle server.
            var loader = Build.Add<BundleSceneLoader>("ParkLoader");
            loader.loadOnStart = false;
            loader.bundleURL = "parkrides";
            loader.firstTryLocalBundle = true;
            loader.checkAppUpdateOnFail = true;
            loader.bindImageProgress = Build.Image("Progress", manager.rootDownloading.transform);

            GameObject failed = Build.UI("Failed", canvas, false);
            Build.Text("Text", failed.transform, "THE RIDE COULD NOT BE LOADED");
            Build.Button("Retry", failed.transform, manager.ClickRetry, "RETRY");
            Build.Button("MainMenu", failed.transform, manager.ClickMainMenu, "MAIN MENU");
            UnityEventTools.AddBoolPersistentListener(loader.OnFailed, manager.rootDownloading.SetActive, false);
            UnityEventTools.AddBoolPersistentListener(loader.OnFailed, failed.SetActive, true);
            GameObject update = Build.Text("UpdateRequired", canvas, "PLEASE UPDATE THE APP", false).gameObject;
            UnityEventTools.AddBoolPersistentListener(loader.OnAppUpdateRequired, update.SetActive, true);
        }

        [Scene("airplane")]
        [Scene("carousel")]
        [Scene("ferris_wheel")]
        static void ParkRide()
        {
            UniversalVRViewer viewer = Build.VRRig();
            // The exit button rides with the viewer, so a preview (viewer off) does not show it.
            Button exit = Build.Button("ExitRide", Build.UI("HUD", viewer.transform).transform, null, "EXIT");
            Build.OnClick(exit, exit.gameObject.AddComponent<UIParkRideExitButton>().ClickExit);
            Build.Camera("@@PreviewCam@@", null, false).transform.position = new Vector3(0f, 5f, -10f);

            var ride = Build.Add<MyParkRideManager>("ParkRide");
            ride.rootVR = Build.Object("VRObjects", null, false);
            // The ad SDK's unit, which the ride shows in VR unless the build flag noEvmera is set.
            Build.Object("AdUnit", ride.rootVR.transform).transform.position = new Vector3(0f, 2f, 8f);
            ride.rootVR.transform.Find("AdUnit").gameObject.AddComponent<Evmera.Unit>();
            ride.mainUI = Build.Canvas("RideMenu");
            Transform ui = ride.mainUI.transform;
            Build.Text("Title", ui, "MY PARK RIDE");
            UnityEventTools.AddBoolPersistentListener(Build.Button("Ride", ui, null, "RIDE").onClick, ride.ClickStartRide, false);
            UnityEventTools.AddBoolPersistentListener(Build.Button("RideVR", ui, null, "RIDE IN VR").onClick, ride.ClickStartRide, true);
            Build.Button("Back", ui, ride.ClickExitRide, "BACK");
        }

        /// <summary>The menu's tiles of the park's rides, each named by its ride id, and the teaser of a locked one.</summary>
        [SceneExtension("menu")]
        static void OfflineRideTiles(Transform canvas)
        {
            GameObject teaser = Build.UI("ParkTeaser", canvas, false);
            Build.Text("Text", teaser.transform, "BUILD THIS RIDE IN MY THEME PARK TO RIDE IT");
            UnityEventTools.AddBoolPersistentListener(Build.Button("CloseTeaser", teaser.transform, null, "OK").onClick, teaser.SetActive, false);

            Transform tiles = Build.UI("ParkRides", canvas).transform;
            for (int i = 0; i < Rides.GetLength(0); i++)
            {
                Button b = Build.Button(Rides[i, 0], tiles, null, Rides[i, 1]);
                var tile = b.gameObject.AddComponent<UIOfflineParkRideTile>();
                tile.rootTeaser = teaser;
                Build.OnClick(b, tile.ClickRide);
                Build.Text("locked", b.transform, "LOCKED");
            }
        }
    }
}
