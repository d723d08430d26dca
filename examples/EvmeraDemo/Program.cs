// The SDK's short example: starts the ad server stand-in on the port the shipped application key
// names, builds a camera and two ad units facing it (an image ad and a video ad), runs the frames
// and prints what the server received.
using System;
using System.Collections.Generic;
using System.Linq;
using Evmera;
using EvmeraServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace EvmeraDemo
{
    public static class Program
    {
        /// <summary>
        /// Maps each adId the server returned to the unit it is credited to; getAd lines fill it,
        /// and impression, summary and destroy lines read it back.
        /// </summary>
        static readonly Dictionary<string, string> unitOfAd = new Dictionary<string, string>();
        /// <summary>
        /// Assigned by the using statement, so Show can read requests while the server runs; it is
        /// disposed when Main leaves the block.
        /// </summary>
        static AdServer server;
        /// <summary>
        /// The number of received requests already printed; each Show prints only the ones after
        /// it.
        /// </summary>
        static int printed;

        public static int Main()
        {
            using (server = new AdServer())
            {
                server.Start();
                Engine.Reset();
                Engine.RegisterScene("demo", Build);
                Engine.LoadFirstScene("demo");
                // Looked up after the scene loads, so the step lambdas move and destroy these same
                // objects.
                GameObject image = GameObject.Find("ImageUnit"), video = GameObject.Find("VideoUnit");

                // Each step applies its change, runs the engine for the given seconds, then prints
                // the requests that arrived in the meantime.
                Show("The image unit faces the camera in full view; the video unit is turned edge-on to it.", 6f, null);
                Show("The video unit faces the camera behind the image unit, which hides it.", 4f, () =>
                {
                    // At z 6 it sits straight behind the image unit, which is at z 3 on the
                    // camera's forward axis.
                    video.transform.position = new Vector3(0f, 0f, 6f);
                    video.transform.rotation = Quaternion.identity;
                });
                // Back at its starting spot (2, 0, 4), but now facing the camera, because the
                // previous step set its rotation to identity.
                Show("The video unit moves out from behind the image unit.", 4f, () => video.transform.position = new Vector3(2f, 0f, 4f));
                Show("Both units are clicked.", 0.5f, () =>
                {
                    // Both clicks happen before the engine runs, video first.
                    Engine.Click("VideoUnit");
                    Engine.Click("ImageUnit");
                });
                Show("The units go.", 1f, () =>
                {
                    UnityEngine.Object.Destroy(image);
                    UnityEngine.Object.Destroy(video);
                });
                Application.Quit();
            }
            return 0;
        }

        /// <summary>A camera and two units; a button on each unit stands for the game's click on it.</summary>
        static void Build()
        {
            // The default transform is at the origin looking along +z, so units placed at positive
            // z lie ahead of it.
            var camera = new GameObject("Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            AddUnit("ImageUnit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f), new Vector3(1.2f, 1f, 1f), Quaternion.identity);
            // Yawed -65 degrees with a 1.77 by 1 face, so it starts nearly edge-on to the camera.
            AddUnit("VideoUnit", Ratio.Landscape, AdType.Video, new Vector3(2f, 0f, 4f), new Vector3(1.77f, 1f, 1f), Quaternion.Euler(0f, -65f, 0f));
        }

        static void AddUnit(string name, Ratio ratio, AdType type, Vector3 position, Vector3 scale, Quaternion rotation)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.transform.localScale = scale;
            go.transform.rotation = rotation;
            Unit unit = go.AddComponent<Unit>();
            unit.configuration.ratio = ratio;
            unit.configuration.adType = type;
            // Tag indices stored as ints; the ratio appears both here and in configuration.ratio.
            unit.configuration.tagsIndexies = new[] { (int)UnitType.Clickable, (int)ratio, (int)Size.M, (int)TimePeriod.Present, (int)AdSetting.Outdoor, (int)SceneLighting.Light, (int)SceneTime.Day };
            // A one-bit mask: 1 shifted left by City's enum value.
            unit.configuration.location = 1 << (int)Location.City;
            // Added as a persistent listener, as the editor would save it, so the engine's click
            // reaches Unit.OnClick.
            UnityEventTools.AddPersistentListener(go.AddComponent<Button>().onClick, unit.OnClick);
        }

        static void Show(string title, float seconds, Action act)
        {
            Console.WriteLine();
            // Prints, for example, "== Both units are clicked. (0.5 s)".
            Console.WriteLine("== " + title + " (" + seconds + " s)");
            if (act != null) act();
            Engine.Run(seconds);
            Received[] all = server.Requests();
            // Requests() returns every request so far, and Skip(printed) drops the ones earlier
            // steps already printed.
            foreach (Received r in all.Skip(printed)) Console.WriteLine("  " + Describe(r));
            printed = all.Length;
        }

        static string Describe(Received r)
        {
            JObject b = r.Body;
            switch (r.Path)
            {
                case "api/signin":
                    // The access token comes from the server's answer, not from the request body.
                    return "sign-in: clientKey " + b["clientKey"] + ", " + b["hardwareDescription"]["deviceModel"] + ", " + b["hardwareDescription"]["os"] + " -> " + r.Answer["data"]["accessToken"];
                case "api/heartbeat":
                    return "heartbeat: " + b["accessToken"];
                case "api/getAd":
                    JArray groups = (JArray)b["adUnits"], ads = (JArray)r.Answer["data"]["ads"];
                    var lines = new List<string> { "ad request (" + b["applicationType"] + "), " + groups.Count + " groups:" };
                    // Group i is read against ads[i]; index 0 is credited to ImageUnit and every
                    // later group to VideoUnit, following Build's order.
                    for (int i = 0; i < groups.Count; i++)
                    {
                        JToken g = groups[i];
                        // Only the first ad in each group's list is recorded.
                        string adId = (string)ads[i][0]["adId"];
                        unitOfAd[adId] = i == 0 ? "ImageUnit" : "VideoUnit";
                        lines.Add("    ratioId " + g["ratioId"] + ", " + g["type"] + ", size " + g["adUnitSizeId"] + ", " + g["timePeriod"] + "/" + g["setting"] + "/" + g["lighting"] + "/" + g["time"]
                            + ", locations " + string.Join(",", g["locations"]) + ", amount " + g["amount"] + " -> " + adId + " (" + unitOfAd[adId] + ")");
                    }
                    return string.Join("\n", lines);
                case "api/postImpression":
                    if (b["clickType"] != null)
                        return "click: " + Ad(b) + ", clickType " + new[] { "ON_IMAGE", "ON_VIDEO", "ON_BUTTON" }[(int)b["clickType"]];
                    return "impression: " + Ad(b) + ", fovCoverage " + b["fovCoverage"] + ", blockingOpacity " + b["blockingOpacity"] + ", lightCondition " + b["lightCondition"];
                case "api/postImpressionSummary":
                    return "summaries: " + string.Join("; ", b["impressions"].Select(s => Ad(s) + ": view " + s["totalViewTime"] + " ms, live " + s["totalLiveTime"]
                        + " ms, first segment " + s["lengthOfRegisteredViewSegment"] + " ms, average FOV " + s["averageFOV"] + ", max FOV " + s["maxFOV"] + ", bounce back " + s["bounceBack"]));
                case "api/destroyUntis":
                    // Each id must have appeared in an earlier getAd line, or the dictionary
                    // lookup throws.
                    return "destroy units: " + string.Join(", ", b["adIds"].Select(id => id + " (" + unitOfAd[(string)id] + ")"));
                default:
                    // A null body marks a request without JSON and is printed as GET; an unknown
                    // path with a body is printed as POST.
                    return (b == null ? "GET " : "POST ") + r.Path;
            }
        }

        static string Ad(JToken body)
        {
            string id = (string)body["adId"];
            return id + " (" + unitOfAd[id] + ")";
        }
    }
}
