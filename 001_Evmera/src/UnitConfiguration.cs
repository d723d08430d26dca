using System;

namespace Evmera
{
    /// <summary>
    /// The ad a unit asks for. Units with equal configurations are requested as one group.
    /// </summary>
    [Serializable]
    public class UnitConfiguration
    {
        public Ratio ratio;

        public AdType adType;

        /// <summary>
        /// One value per AdTag position.
        /// </summary>
        public int[] tagsIndexies;

        /// <summary>
        /// Bit j selects the j-th Location.
        /// </summary>
        public int location;

        internal int ratioID
        {
            get
            {
                switch (ratio)
                {
                    case Ratio.Box:
                        return Constants.UnitMode.BOX_ID;
                    case Ratio.Portrait:
                        return Constants.UnitMode.PORTRAIT_ID;
                    default:
                        return Constants.UnitMode.LANDSCAPE_ID;
                }
            }
        }

        internal string key
        {
            get { return string.Join("|", ratioID, adType, string.Join(",", tagsIndexies), location); }
        }
    }
}
