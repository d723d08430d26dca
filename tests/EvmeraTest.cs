// Base of the SDK's tests: an ad server stand-in on a free port, the SDK's settings data pointing at
// it from a Resources folder of the test's own, scenes built from code, and the SDK torn down with
// its scene at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evmera;
using EvmeraServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;

namespace Tests
{
    public abstract class EvmeraTest : EngineTest
    {
        protected readonly AdServer Server = new AdServer(0);
        readonly string resources;

        protected EvmeraTest()
        {
            Server.Start();
            resources = Path.Combine(DataFolder, "Resources");
            Resources.Folders.Insert(0, resources);
            WriteSettings(SDKMode.AR, Evmera.Environment.RELEASE, Server.Key("release"), Server.Key("sandbox"));
            // Each test is a fresh start of the app: the hosts decoded from the keys are kept for its life.
            foreach (string field in new[] { "hostReleaseAddress", "hostSandboxAddress" })
                typeof(Constants.CommunicationManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Engine.RegisterScene("evmera-empty", () => { });
        }

        protected void WriteSettings(SDKMode mode, Evmera.Environment environment, string releaseKey, string sandboxKey)
        {
            Directory.CreateDirectory(Path.Combine(resources, "Data"));
            var settings = new JObject { ["mode"] = (int)mode, ["environment"] = (int)environment, ["releaseApplicationKey"] = releaseKey, ["sandboxApplicationKey"] = sandboxKey };
            File.WriteAllText(Path.Combine(resources, "Data", "Settings.json"), settings.ToString());
        }

        public override void Dispose()
        {
            // The SDK goes with its scene; a second frame lands the reports that sends.
            SceneManager.LoadScene("evmera-empty");
            Engine.Step();
            Engine.Step();
            Session.Deactivate();
            Resources.Folders.Remove(resources);
            Server.Dispose();
            base.Dispose();
        }

        /// <summary>Loads a scene with a camera at the origin looking along +z and what build adds.</summary>
        protected static Camera LoadScene(Action build)
        {
            Engine.RegisterScene("evmera-test", () =>
            {
                new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                build();
            });
            Engine.LoadFirstScene("evmera-test");
            return Camera.main;
        }

        protected static Unit AddUnit(string name, Ratio ratio, AdType type, Vector3 position, float yaw = 0f, UnitType unitType = UnitType.Clickable)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            Unit unit = go.AddComponent<Unit>();
            unit.configuration.ratio = ratio;
            unit.configuration.adType = type;
            unit.configuration.tagsIndexies = new[] { (int)unitType, (int)ratio, (int)Size.M, (int)TimePeriod.Present, (int)AdSetting.Outdoor, (int)SceneLighting.Light, (int)SceneTime.Day };
            unit.configuration.location = 1 << (int)Location.City;
            return unit;
        }

        /// <summary>The texture a unit shows, or null while it is hidden.</summary>
        protected static Texture Shown(Unit unit)
        {
            var renderer = unit.GetComponent<MeshRenderer>();
            return renderer.enabled ? renderer.sharedMaterial.mainTexture : null;
        }

        protected JObject[] Bodies(string path) { return Server.Requests(path).Select(r => r.Body).ToArray(); }

        protected JObject[] Impressions(string adId = null)
        {
            return Bodies("api/postImpression").Where(b => b["clickType"] == null && (adId == null || (string)b["adId"] == adId)).ToArray();
        }

        /// <summary>The ad ids the server gave, in the order of the request's groups and units.</summary>
        protected string[] ServedAds(int request = 0)
        {
            return Server.Requests("api/getAd")[request].Answer["data"]["ads"].SelectMany(g => g.Type == JTokenType.Null ? new string[0] : g.Select(a => (string)a["adId"])).ToArray();
        }

        protected static void RunUntil(Func<bool> condition, float seconds)
        {
            if (!Engine.RunUntil(condition, seconds)) throw new TimeoutException("not reached in " + seconds + " s");
        }
    }
}
