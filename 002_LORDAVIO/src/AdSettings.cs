/// <summary>
/// Holds a single private static integer, initialised to 1.
/// </summary>
public class AdSettings
{
    private static int showCustom = 1;
}
