/*
 * Base for billboard ad sources: BillboardAd calls Init to get a CPM, then LoadAd, which must
 * invoke its callback with the result.
 */
using System;
using UnityEngine;

namespace LORDAVIO.Ads.Behaviours
{
    public abstract class BillboardAdProvider : MonoBehaviour
    {
        public abstract int Init(BillboardAd container);

        public abstract void LoadAd(Action<bool> completed);

        public abstract bool IsInteractable();

        public abstract string GetProviderName();

        protected virtual int GetCpmConfig(int defaultCpm = 0)
        {
            int lowCpm = GetSettingsInt("cx_" + GetProviderName().ToLower() + "_cpmlow", 0);
            int highCpm = GetSettingsInt("cx_" + GetProviderName().ToLower() + "_cpmhigh", -1);
            int cpm = GetSettingsInt("cx_" + GetProviderName().ToLower() + "_cpm", defaultCpm);

            // A high CPM set above the low one picks a random whole CPM from low to high
            // inclusive; e.g. low 2 and high 5 give Range(2, 6), so 2 to 5. Otherwise the fixed
            // cpm setting applies.
            if (highCpm > -1 && highCpm > lowCpm) {
                cpm = UnityEngine.Random.Range(lowCpm, highCpm + 1);
            }

            return cpm;
        }

        protected int GetSettingsInt(string name, int def)
        {
            int cpm = def;
            string videoCpm = CoreX.CxApi.Settings.GetVariable(name, string.Empty + def);
            // An unparsable value falls back to def.
            if (int.TryParse(videoCpm, out cpm)) {

            } else
                cpm = def;
            return cpm;
        }
    }
}
