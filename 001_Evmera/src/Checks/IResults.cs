namespace Evmera.Checks
{
    /// <summary>
    /// A check's result for one target; ResultsManager tells the kinds apart by type.
    /// </summary>
    internal interface IResults
    {
    }
}
