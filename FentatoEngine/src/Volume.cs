namespace Fentato.Engine
{
    /// <summary>
    /// Sound and music volume steps, in order; SoundManager maps each to a category volume.
    /// </summary>
    public enum Volume
    {
        OFF,
        VERY_LOW,
        LOW,
        NORMAL,
        HIGH,
        VERY_HIGH,

        Normal = NORMAL,
    }
}
