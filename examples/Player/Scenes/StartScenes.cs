// Scenes of the app's start, menus and exit screens (jobs 1-4): fetch-content, fetch-failed, menu,
// channels-vr, exit-menu, exit-vr and update-app.
using CoreX;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Each [Scene] method builds one scene from scratch; fetch-content and menu pass their canvas
    /// to Scenes.Extend, and the other scenes do not.
    /// </summary>
    static class StartScenes
    {
        [Scene("fetch-content")]
        static void FetchContentScene()
        {
            Build.Camera();
            // CxApi is added in fetch-content only, alongside the FetchContent component.
            Build.Add<CxApi>("CxApi");
            Transform canvas = Build.Canvas().transform;
            Build.Text("Loading", canvas, "LOADING...");
            Build.Add<FetchContent>("FetchContent");
            Scenes.Extend("fetch-content", canvas);
        }

        [Scene("fetch-failed")]
        static void FetchFailed()
        {
            Build.Camera();
            Build.Text("Message", Build.Canvas().transform, "The rides could not be loaded.");
        }

        [Scene("menu")]
        static void Menu()
        {
            Camera cam = Build.Camera();
            // The camera's Animation gets an empty AnimationClip registered under the name
            // cubeexpand.
            cam.gameObject.AddComponent<Animation>().AddClip(new AnimationClip(), "cubeexpand");
            Transform canvas = Build.Canvas().transform;
            var menu = Build.Add<MainMenuManager>("MainMenu");
            menu.imgBackground = Build.Image("Background", canvas);
            menu.txtVersion = Build.Text("Version", canvas, "v");
            menu.txtFavs = Build.Text("Favorites", canvas, "Favorites");
            menu.rootLoading = Build.Text("Loading", canvas, "LOADING...", false).gameObject;

            // The list holds one template row, kept as menu.firstListItem, followed by the MORE
            // CHANNELS button kept as menu.expandListItem.
            Transform list = Build.UI("List", canvas).transform;
            GameObject row = Build.UI("ListItem", list);
            // The row's own Button and its Action button both pass the row itself, to
            // menu.ClickBooth and menu.ClickAction.
            Build.OnClick(row.AddComponent<Button>(), menu.ClickBooth, row);
            Transform tile = Build.Image("Tile", row.transform).transform;
            Build.Text("Title", tile);
            Build.Text("@new@", tile, "NEW");
            Build.Text("@updated@", tile, "UPDATED");
            Build.Text("@type@", tile, "3D");
            Build.OnClick(Build.Button("Action", row.transform, null, ""), menu.ClickAction, row);
            menu.firstListItem = row;
            menu.expandListItem = Build.Button("ExpandMore", list, menu.ClickExpandMore, "MORE CHANNELS").gameObject;

            Build.Button("Fantasy1", canvas, menu.ClickFantasy1, "FANTASY RIDE");
            Build.Button("MusicRide", canvas, menu.ClickMusicRide, "MUSIC RIDE");
            Build.Button("TycoonMode", canvas, menu.ClickTycoonMode, "MY THEME PARK");
            Build.Button("VRRacer", canvas, menu.ClickVRRacer, "VR RACER");
            Build.Button("Galaxy360", canvas, menu.ClickGalaxy360, "GALAXY 360");
            // Unlike the other menu buttons, Tip1 passes an argument, 1, to menu.OpenTip.
            Build.OnClick(Build.Button("Tip1", canvas, null, "TIP"), menu.OpenTip, 1);
            Build.Button("AdCube", canvas, menu.OnExpandAdCube, "AD CUBE");
            Build.Button("AdCubeClose", canvas, menu.OnCloseAdCube, "CLOSE CUBE");
            Build.Button("Test", canvas, menu.ClickTest, "TEST");
            Scenes.Extend("menu", canvas);
        }

        [Scene("channels-vr")]
        static void ChannelsVR()
        {
            Build.VRRig();
            Transform canvas = Build.Canvas().transform;
            // The canvas is switched to world space; this scene has a VR rig and builds no camera.
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var grid = Build.Add<ChannelsVRManager>("ChannelsVR");
            // The two rows give 4 + 5 = 9 slots, all named Slot.
            grid.rootList = Row("Row1", canvas, grid, 4);
            grid.rootList2 = Row("Row2", canvas, grid, 5);
            Build.Button("CubeExpand", canvas, grid.CubeExpand, "AD CUBE");
            Build.Button("CubeClose", canvas, grid.CubeClose, "CLOSE CUBE");
        }

        /// <summary>
        /// Each slot gets an Image, a Button that passes the slot to grid.ClickBooth, and a Title
        /// text; a slot count of 0 leaves an empty row.
        /// </summary>
        static Transform Row(string name, Transform canvas, ChannelsVRManager grid, int slots)
        {
            Transform row = Build.UI(name, canvas).transform;
            for (int i = 0; i < slots; i++)
            {
                GameObject slot = Build.UI("Slot", row);
                slot.AddComponent<Image>();
                Build.OnClick(slot.AddComponent<Button>(), grid.ClickBooth, slot);
                Build.Text("Title", slot.transform);
            }
            return row;
        }

        [Scene("exit-menu")]
        static void ExitMenu()
        {
            Build.Camera();
            Transform canvas = Build.Canvas().transform;
            var exit = Build.Add<ExitMenuManager>("ExitMenu");
            Build.Text("Question", canvas, "Do you want to leave the app?");
            Build.Button("Exit", canvas, exit.ClickExit, "EXIT");
            Build.Button("Cancel", canvas, exit.ClickCancel, "CANCEL");
        }

        [Scene("exit-vr")]
        static void ExitVR()
        {
            Build.VRRig();
            // exit-vr has no buttons, only a message under a VR rig and an ExitVRManager.
            Build.Text("Message", Build.Canvas().transform, "Take off your headset.");
            Build.Add<ExitVRManager>("ExitVR");
        }

        [Scene("update-app")]
        static void UpdateApp()
        {
            Build.Camera();
            Transform canvas = Build.Canvas().transform;
            var update = Build.Add<UpdateAppManager>("UpdateApp");
            // Both roots have an UPDATE button calling update.ClickUpdate; only Recommended also
            // has SKIP, which calls update.ClickSkip.
            update.rootRequired = Build.UI("Required", canvas);
            Build.Text("Message", update.rootRequired.transform, "An update is required to continue.");
            Build.Button("Update", update.rootRequired.transform, update.ClickUpdate, "UPDATE");
            update.rootRecommended = Build.UI("Recommended", canvas);
            Build.Text("Message", update.rootRecommended.transform, "A new version is available.");
            Build.Button("Update", update.rootRecommended.transform, update.ClickUpdate, "UPDATE");
            Build.Button("Skip", update.rootRecommended.transform, update.ClickSkip, "SKIP");
        }
    }
}
