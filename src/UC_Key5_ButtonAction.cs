namespace IntraoralCamera
{
    /// <summary>
    /// ARI_Z1 handpiece: the same five keys as IOCA_Key5, whose LED is written with the fixed
    /// LedOnValue / LedOffValue.
    /// </summary>
    internal class UC_Key5_ButtonAction : IOCA_Key5_ButtonAction
    {
    }
}
