namespace Fentato.Engine
{
    /// <summary>
    /// How CameraManager.SetupSplitScreen lays cameras over the screen. The game's names are other
    /// spellings of the engine's arrangements.
    /// </summary>
    public enum CameraArrangement
    {
        FullScreen,
        TopBottomSplit,
        LeftRightSplit,
        QuadSplit,
        ThreeWayTopSplit,
        ThreeWayBottomSplit,
        ThreeWayLeftSplit,
        ThreeWayRightSplit,

        // One view: single player, and hot-seat players taking turns
        Single = FullScreen,
        FrontSingle = FullScreen,
        None = FullScreen,

        // Two views side by side, slots 0 and 1
        SideBySide = LeftRightSplit,
        VerticalSplit = LeftRightSplit,

        // Two views one above the other, slots 0 and 2
        TopAndBottom = TopBottomSplit,
        HorizontalSplit = TopBottomSplit,
    }
}
