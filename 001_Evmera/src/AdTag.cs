namespace Evmera
{
    /// <summary>
    /// Positions in a unit configuration's tagsIndexies, in the order of the public Tag enum.
    /// </summary>
    internal enum AdTag
    {
        unitType,
        ratio,
        adUnitSizeId,
        timePeriod,
        setting,
        lighting,
        time
    }
}
