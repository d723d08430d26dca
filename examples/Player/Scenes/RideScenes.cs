// Scenes of the coaster rides (jobs 6-8): the channel ride "jungleride", the menu's "fantasy1" and the
// music ride "alienmusic". The cart, with the VR rig riding in it, loops over the track pieces Station,
// Lift, Drop and Complete (the completion track); sections, a tunnel and billboards line the way.
using System;
using Admix.AdmixCore;
using AudioVisualizer;
using CoreX;
using LORDAVIO.Ads.Behaviours;
using uAudio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenFulcrum.Track;

namespace Player
{
    /// <summary>
    /// Each [Scene] method builds its ride through Coaster, which returns the select-mode UI:
    /// jungleride hands it to Scenes.Extend, fantasy1 drops it, and alienmusic adds its music
    /// controls under it.
    /// </summary>
    static class RideScenes
    {
        [Scene("jungleride")]
        static void JungleRide()
        {
            // Jungleride is the only ride here that passes 1 for skipComplete; the other two pass
            // 0.
            Scenes.Extend("jungleride", Coaster("JUNGLE COASTER", 1));
        }

        [Scene("fantasy1")]
        static void Fantasy1()
        {
            Coaster("FANTASY RIDE", 0);
        }

        [Scene("alienmusic")]
        static void AlienMusic()
        {
            Transform select = Coaster("ALIEN MUSIC RIDE", 0);
            GameObject music = Build.Object("Music");
            music.AddComponent<uAudioStreamer>();
            var player = music.AddComponent<MusicAudioManager>();
            var beats = music.AddComponent<AudioEventListener>();
            // The beat listener starts disabled; the persistent listener added below on each start
            // button sets its enabled property to true, so beats begin only after VR or NO VR is
            // clicked.
            beats.enabled = false;
            foreach (string mode in new[] { "VR", "NoVR" })
            {
                // Find looks up the buttons Coaster named "VR" and "NoVR" directly under the
                // select-mode UI; if either is renamed there, Find returns null and GetComponent
                // throws.
                Button start = select.Find(mode).GetComponent<Button>();
                // Each start button gets player.StartSelected in addition to the ride.StartRide
                // listener that Coaster already added to it.
                UnityEventTools.AddPersistentListener(start.onClick, player.StartSelected);
                // the editor's wiring of the listener's "enabled" property
                UnityEventTools.AddBoolPersistentListener(start.onClick, (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), beats, "set_enabled"), true);
            }

            var selection = Build.UI("Stations", select).AddComponent<MusicSelection>();
            // labels and urls are read by the same index; the loop runs over labels, so a shorter
            // urls array would throw at urls[i].
            string[] labels = { "NO MUSIC", "ALIEN SYNTH", "SPACE DRUMS" };
            string[] urls = { "", "https://radio.example.com/alien-synth.mp3", "https://radio.example.com/space-drums.mp3" };
            selection.musicButtons = new Button[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                Button b = Build.Button("Station" + i, selection.transform);
                Build.Text("Selected", b.transform, ">");
                Build.Text("Text", b.transform, labels[i]);
                // The URL and the button are stored as persistent arguments in onClick, so each
                // button keeps its own values instead of sharing the loop's variables.
                UnityEventTools.AddStringPersistentListener(b.onClick, selection.SelectStreamingURL, urls[i]);
                UnityEventTools.AddObjectPersistentListener(b.onClick, selection.SelectButton, b);
                selection.musicButtons[i] = b;
            }

            var visualizer = Build.Add<OnMusicEvent>("Visualizer");
            visualizer.lerpSpeed = 5f;
            // Speakers sit at z = 40 with x = -6 + 6i: i = 0, 1 and 2 give -6, 0 and 6.
            for (int i = 0; i < 3; i++)
            {
                GameObject speaker = Build.Object("Speaker" + i);
                speaker.transform.position = new Vector3(-6 + 6 * i, 0, 40);
                visualizer.objects.Add(speaker);
            }
        }

        /// <summary>Builds a coaster ride; returns its select-mode UI.</summary>
        static Transform Coaster(string title, int skipComplete)
        {
            // One canvas holds every screen-space UI of the ride: the lever button, select mode,
            // back button, end menu and loading text.
            Transform canvas = Build.Canvas().transform;
            var ride = Build.Add<Ride3DManager>("Ride");
            ride.skipComplete = skipComplete;

            Transform coaster = Build.Object("Coaster").transform;
            // Four pieces 30 units apart along z (Station 0, Lift 30, Drop 60, Complete 90); each
            // links to the next as it is made, and index 0 has no previous piece to link.
            string[] names = { "Station", "Lift", "Drop", "Complete" };
            var pieces = new Track[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                pieces[i] = Build.Add<Track>(names[i], coaster);
                pieces[i].transform.position = new Vector3(0, 0, 30 * i);
                if (i > 0) pieces[i - 1].NextTrack = pieces[i];
            }
            // Closing the chain makes the track a loop, with Complete running back into Station.
            pieces[pieces.Length - 1].NextTrack = pieces[0];
            ride.rideCompleteTrack = pieces[pieces.Length - 1];
            Build.Object("@tracks@");

            var cart = Build.Add<TrackCart>("Cart");
            // The cart starts on Station; the VR rig and lever are children of its transform, so
            // they move with it.
            cart.CurrentTrack = pieces[0];
            cart.gameObject.AddComponent<BoxCollider>();
            var cm = cart.gameObject.AddComponent<CartManager>();
            Build.VRRig(cart.transform);
            cm.leverAnimation = Build.Add<Animation>("Lever", cart.transform);
            cm.leverAnimation.enabled = false;
            cm.rootLeverUI = Build.UI("LeverUI", canvas);
            Build.Button("PullLever", cm.rootLeverUI.transform, cm.OnPullLever, "PULL THE LEVER");

            // Station's section is the starting one and shows the track; Drop's Cave section has
            // both flags false.
            Section("Jungle", pieces[0], true, true);
            Section("Cave", pieces[2], false, false);
            // Both tunnels swap the same two objects: TunnelIn on Lift activates TunnelDark and
            // deactivates Sun, and TunnelOut on Complete does the reverse.
            GameObject dark = Build.Object("TunnelDark", null, false);
            GameObject sun = Build.Object("Sun");
            Tunnel("TunnelIn", pieces[1], dark, sun);
            Tunnel("TunnelOut", pieces[3], sun, dark);

            // This transform is returned to the scene methods; AlienMusic depends on the child
            // names VR and NoVR given below.
            Transform select = Build.UI("@@select-mode@@", canvas).transform;
            Build.Text("Title", select, title);
            // Both mode buttons call ride.StartRide, VR with true and NO VR with false, stored as
            // persistent bool arguments.
            UnityEventTools.AddBoolPersistentListener(Build.Button("VR", select, null, "VR MODE").onClick, ride.StartRide, true);
            UnityEventTools.AddBoolPersistentListener(Build.Button("NoVR", select, null, "NO VR").onClick, ride.StartRide, false);
            Build.Image("TileAd", select).gameObject.AddComponent<UITileAd>();
            Build.Button("Back", Build.UI("@@back@@", canvas).transform, ride.ExitRide, "BACK");
            ride.rootCompleteMenu = Build.UI("EndMenu", canvas);
            Build.Text("Title", ride.rootCompleteMenu.transform, "RIDE COMPLETE");
            Build.Button("Continue", ride.rootCompleteMenu.transform, ride.ContinueRide, "RIDE AGAIN");
            Build.Button("Exit", ride.rootCompleteMenu.transform, ride.ExitRide, "EXIT");

            // Only adCube's onClosed is wired here, to StartRidingCart; adCubeDuringUI gets no
            // listener.
            ride.adCubeDuringUI = Cube("AdCubeDuringUI");
            ride.adCube = Cube("AdCube");
            UnityEventTools.AddPersistentListener(ride.adCube.onClosed, ride.StartRidingCart);

            // There is one billboard per ShowBillboard mode; the returned BillboardAd lets the
            // Delay and Distance ones get a delay of 3 and a distance of 15.
            Billboard("BillboardStation", ShowBillboard.DisplayMode, new Vector3(6, 0, 0));
            Billboard("BillboardLift", ShowBillboard.Manual, new Vector3(6, 0, 30));
            Billboard("BillboardTunnel", ShowBillboard.Delay, new Vector3(-6, 0, 30)).delay = 3f;
            Billboard("BillboardDrop", ShowBillboard.Distance, new Vector3(6, 0, 50)).distance = 15f;
            // When WaitBillboardAds raises OnReady, the persistent call SetActive(false) hides the
            // LOADING ADS text.
            var wait = Build.Add<WaitBillboardAds>("WaitBillboards");
            GameObject loading = Build.Text("LoadingAds", canvas, "LOADING ADS...").gameObject;
            UnityEventTools.AddBoolPersistentListener(wait.OnReady, loading.SetActive, false);
            return select;
        }

        /// <summary>
        /// For name "Jungle" this makes a child JungleTrigger on the piece with a trigger
        /// BoxCollider, an object Jungle as its attachedSection, and a skybox material named
        /// JungleSky.
        /// </summary>
        static void Section(string name, Track piece, bool start, bool showTrack)
        {
            var trigger = Build.Add<SectionTrigger>(name + "Trigger", piece.transform);
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trigger.attachedSection = Build.Object(name);
            trigger.startSection = start;
            trigger.showTrack = showTrack;
            trigger.skybox = new Material((Shader)null) { name = name + "Sky" };
        }

        static void Tunnel(string name, Track piece, GameObject on, GameObject off)
        {
            var trigger = Build.Add<TunnelEffectTrigger>(name, piece.transform);
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trigger.activateObjects = new[] { on };
            trigger.deactivateObjects = new[] { off };
        }

        static InSceneAdCube Cube(string name)
        {
            var cube = Build.Add<InSceneAdCube>(name, null, false);
            Build.Text("Label", cube.transform, "SPONSORED");
            return cube;
        }

        /// <summary>A billboard: its providers (video and image Admix, Anzu) under child 0, the Admix requests, overlays.</summary>
        static BillboardAd Billboard(string name, ShowBillboard mode, Vector3 position)
        {
            GameObject go = Build.Object(name);
            go.transform.position = position;
            Transform providers = Build.Object("Providers", go.transform).transform;
            // The two AdMixBillboard providers differ only in the video flag, which is set true on
            // AdMixVideo.
            Build.Add<AdMixBillboard>("AdMixVideo", providers, false).video = true;
            Build.Add<AdMixBillboard>("AdMix", providers, false);
            GameObject anzu = Build.Object("Anzu", providers, false);
            var texture = anzu.AddComponent<AnzuBillboardTexture>();
            texture.clickButton = Build.Button("Click", anzu.transform, texture.OnClick, "LEARN MORE");
            anzu.AddComponent<AnzuBillboard>();

            var ad = go.AddComponent<BillboardAd>();
            ad.showMode = mode;
            ad.adMixImage = Build.Add<advirRequest>("AdmixImage", go.transform, false);
            ad.adMixVideo = Build.Add<advirRequest>("AdmixVideo", go.transform, false);
            ad.loadingOverlay = Build.Text("Loading", go.transform, "LOADING AD", false).transform;
            ad.adLabelOverlay = Build.Text("AdLabel", go.transform, "AD").transform;
            Build.Object("@@editor@@", go.transform);
            // The billboard is returned so callers can set the mode-specific fields, as Coaster
            // does with delay and distance.
            return ad;
        }
    }
}
