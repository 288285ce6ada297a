namespace Fentato.Engine
{
    /// <summary>
    /// Control sensitivity steps, in order; PlayerSavedSettings.SensitivityScale maps each to a
    /// scale.
    /// </summary>
    public enum Sensitivity
    {
        VERY_LOW,
        LOW,
        NORMAL,
        HIGH,
        VERY_HIGH,

        Normal = NORMAL,
    }
}
