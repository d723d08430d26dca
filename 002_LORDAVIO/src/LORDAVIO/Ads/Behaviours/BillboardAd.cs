/*
 * Loads one billboard ad from a waterfall of BillboardAdProvider components found under the
 * object's first child. Each provider's Init returns a CPM. Negative CPMs are dropped, and the
 * rest are ordered highest CPM first, then tried one by one until a load succeeds. Start uses
 * showMode to decide when loading begins, and the Unity events and the two overlays report
 * loading, success and failure. Loading runs at most once per instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HeavyDutyInspector;

namespace LORDAVIO.Ads.Behaviours
{
    public class BillboardAd : MonoBehaviour
    {
        [HideConditional("showMode", (int)ShowBillboard.Delay)]
        public float delay = 1f;
        [HideConditional("showMode", (int)ShowBillboard.Distance)]
        public float distance = 50f;

        public string placementTag = "billboard";
        public bool staticObject = true;
        public bool allowVideo = true;
        public bool allowInteraction = true;

        public ShowBillboard showMode; 
        public Transform loadingOverlay; 
        public Transform adLabelOverlay;

        [Header("Events")]
        public UnityEngine.Events.UnityEvent OnStart;
        public UnityEngine.Events.UnityEvent OnLoading;
        public UnityEngine.Events.UnityEvent OnAdReady;
        public UnityEngine.Events.UnityEvent OnAdFailed;

        [Header("External Placements")]
        public Admix.AdmixCore.advirRequest adMixImage;
        [HideConditional("allowVideo", true)]
        public Admix.AdmixCore.advirRequest adMixVideo;


        /// <summary>
        /// Kept in descending CPM order by AddToList, index-aligned with the local cpmMapping list.
        /// </summary>
        private List<BillboardAdProvider> providers = new List<BillboardAdProvider>();
        private Transform rootProviders;

        /// <summary>
        /// Set on the first load attempt and never reset, so later calls to LoadBillboard do
        /// nothing, even after a failure.
        /// </summary>
        private bool _loadCalled = false;

        void Awake()
        {
            DisableEditorObjects();
            // The ad label only appears once an ad has loaded.
            if(adLabelOverlay)
                adLabelOverlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Force show billboard. 
        /// </summary>
        public void LoadBillboard()
        {
            StartCoroutine(_LoadBillboard());
        }

        IEnumerator _LoadBillboard()
        {
            if(!_loadCalled) {
                _loadCalled = true;

                OnLoading.Invoke();

                if (loadingOverlay)
                    loadingOverlay.gameObject.SetActive(true);
                string providerName = string.Empty;
                // An empty placement tag fails before any provider is initialised, and the loading
                // overlay is turned off again.
                if (string.IsNullOrEmpty(this.placementTag)) {
                    if (loadingOverlay)
                        loadingOverlay.gameObject.SetActive(false);
                    Debug.LogError("Billboard Placement not set");
                    OnAdFailed.Invoke();
                    yield break;
                }

                // Providers are looked up only among the direct children of the first child
                // transform.
                rootProviders = transform.GetChild(0);
                var cpmMapping = new List<int>();

                for (int i = 0; i < rootProviders.childCount; i++) {
                    var child = rootProviders.GetChild(i);
                    var prov = child.GetComponent<BillboardAdProvider>();
                    if (prov) {
                        var cpm = prov.Init(this);
                        // A negative CPM from Init keeps the provider out of the waterfall.
                        if (cpm >= 0) {
                            AddToList(prov, cpm, cpmMapping);
                        }
                    }
                }

                bool isLoaded = false;
                // Providers are tried strictly in order; the next one starts only after the
                // current one has reported back with a failure.
                foreach (var p in providers) {
                    bool loading = true;
                    p.LoadAd((ok) => {
                        isLoaded = ok;
                        if(ok)
                        {
                            providerName = p.GetProviderName();
                        }
                        loading = false;
                    });

                    // Polls once per frame until the provider's callback clears the flag.
                    while(loading) {
						Debug.Log("Loading... "+ p.GetProviderName());
                        yield return new WaitForEndOfFrame();
                    }

                    if(isLoaded)
                        break;
                }

                if (loadingOverlay)
                    loadingOverlay.gameObject.SetActive(false);

                if(isLoaded) {
                    if (adLabelOverlay)
                        adLabelOverlay.gameObject.SetActive(true);
                    
                    OnAdReady.Invoke();
                    // The impression is tracked under the name of the provider that succeeded.
                    CoreX.CxApi.Analytics.TrackAdImpression(providerName, 7, true);
                }
                else {
                    OnAdFailed.Invoke();
                }
            }   
        }

        IEnumerator Start()
        {
            OnStart.Invoke();

            if (this.showMode == ShowBillboard.DisplayMode) {
                yield return _LoadBillboard();
            }
            else if (this.showMode == ShowBillboard.Delay) {
                // A zero or negative delay loads without waiting.
                if (delay > 0) {
                    yield return new WaitForSeconds(delay);
                }
                yield return _LoadBillboard();
            }
            else if (this.showMode == ShowBillboard.Distance) {
                // Without a main camera, Distance mode never loads on its own, and LoadBillboard
                // must then be called.
                if (Camera.main) {
                    var player = Camera.main.transform;

                    var currentDistance = Vector3.Distance(transform.position, player.position);

                    // The camera transform is read once, but both positions are re-read each
                    // frame, so loading starts when either object moves within range.
                    while (currentDistance > distance) {
                        yield return new WaitForEndOfFrame();
                        currentDistance = Vector3.Distance(transform.position, player.position);
                    }

                    yield return _LoadBillboard();
                }
            }
        }

        /// <summary>
        /// Inserts before the first entry with a strictly lower CPM, so ties keep Init order; e.g.
        /// CPMs 5, 8, 5 build [5], then [8, 5], then [8, 5, 5].
        /// </summary>
        void AddToList(BillboardAdProvider prov, int cpm, List<int> cpmMap)
        {
            if (cpmMap.Count == 0) {
                providers.Add(prov);
                cpmMap.Add(cpm);
                return;
            }

            for (int i = 0; i < providers.Count; i++) {
                if (cpmMap[i] < cpm) {
                    providers.Insert(i, prov);
                    cpmMap.Insert(i, cpm);
                    return;
                }
            }

            providers.Add(prov);
            cpmMap.Add(cpm);
        }

        void DisableEditorObjects()
        {
            for (int i = 0; i < transform.childCount; i++ )
            {
                if(transform.GetChild(i).name == "@@editor@@") {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
}
