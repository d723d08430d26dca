// Helpers for the Player's scene builders: they create the objects a scene file would hold and wire
// buttons to their handlers as persistent listeners, as the Unity editor does.
using CoreX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static class Build
    {
        public static GameObject Object(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the object keeps its default local transform under
            // the parent instead of its world position.
            if (parent != null) go.transform.SetParent(parent, false);
            // Components added to an object created inactive don't get Awake until the object is
            // activated.
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
        {
            return Object(name, parent, active).AddComponent<T>();
        }

        public static GameObject UI(string name, Transform parent, bool active = true)
        {
            // Created with a RectTransform from the start, so UI components lay out against the
            // parent.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static Canvas Canvas(string name = "Canvas")
        {
            // There is no parent parameter, so every canvas is created as a root.
            return new GameObject(name, typeof(RectTransform)).AddComponent<Canvas>();
        }

        public static Camera Camera(string name = "Main Camera", Transform parent = null, bool main = true)
        {
            GameObject go = Object(name, parent);
            // Only this tag lets Camera.main find the camera.
            if (main) go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        public static Text Text(string name, Transform parent, string text = "", bool active = true)
        {
            Text t = UI(name, parent, active).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent, bool active = true)
        {
            return UI(name, parent, active).AddComponent<Image>();
        }

        /// <summary>A button with an Image and a child "Text" label, its click wired to the handler.</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick = null, string label = null, bool active = true)
        {
            GameObject go = UI(name, parent, active);
            Image img = go.AddComponent<Image>();
            Button b = go.AddComponent<Button>();
            b.targetGraphic = img;
            // The label is a child named "Text"; without a label the button has no child.
            if (label != null) Text("Text", go.transform, label);
            if (onClick != null) OnClick(b, onClick);
            return b;
        }

        /// <summary>The VR camera rig: "VRRig" holding "VRCamera" (main camera, UniversalVRViewer, head tracking).</summary>
        public static UniversalVRViewer VRRig(Transform parent = null)
        {
            GameObject rig = Object("VRRig", parent);
            // Tagged as the main camera, so Camera.main finds the rig's eye.
            Camera cam = Camera("VRCamera", rig.transform);
            cam.gameObject.AddComponent<NoGyroHeadTracking>();
            return cam.gameObject.AddComponent<UniversalVRViewer>();
        }

        public static void OnClick(Button button, UnityAction handler)
        {
            // The listener goes into the event's serialized list, like one set in the editor,
            // rather than the runtime-only list that AddListener fills.
            UnityEventTools.AddPersistentListener(button.onClick, handler);
        }

        public static void OnClick(Button button, UnityAction<int> handler, int argument)
        {
            // The argument is stored with the listener and passed on every click.
            UnityEventTools.AddIntPersistentListener(button.onClick, handler, argument);
        }

        public static void OnClick(Button button, UnityAction<GameObject> handler, GameObject argument)
        {
            UnityEventTools.AddObjectPersistentListener(button.onClick, handler, argument);
        }
    }
}
