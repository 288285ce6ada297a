namespace Fentato.Engine
{
    /// <summary>
    /// Where on the back buffer a camera, or a HUD element, is drawn. The first nine are the
    /// rectangles BaseCamera.ViewLocation and GraphicsDeviceExtensions.SetViewport know; every
    /// other name is another spelling of one of them, so a value set under one name is read back
    /// under the other.
    /// </summary>
    public enum ViewportLocation
    {
        FullScreen,
        TopHalf,
        BottomHalf,
        LeftHalf,
        RightHalf,
        TopLeftQuarter,
        TopRightQuarter,
        BottomLeftQuarter,
        BottomRightQuarter,

        // The whole screen, shared by every player
        Fullscreen = FullScreen,
        Single = FullScreen,
        None = FullScreen,
        TopScreen = FullScreen,

        // Halves of a two way split
        TopSplit = TopHalf,
        BottomSplit = BottomHalf,
        LeftSplit = LeftHalf,
        RightSplit = RightHalf,

        // The first player's view in split screen. Split-screen games are played side by side
        // (CameraArrangement.SideBySide), where CameraManager gives the first player the left half.
        TopLeft = LeftHalf,
        Primary = LeftHalf,
        TwoPlayerLeft = LeftHalf,
        LeftMostScreen = LeftHalf,
        SplitScreenTopRight = LeftHalf,
        Split = LeftHalf,
        MiddleBottom = LeftHalf,
        TopCenter = LeftHalf,

        // The second player's view in split screen, the right half
        BottomLeft = RightHalf,
        Secondary = RightHalf,
        TwoPlayerRight = RightHalf,
        RightMostScreen = RightHalf,
        SplitScreenBottomRight = RightHalf,
        MainPlayer = RightHalf,
        Right = RightHalf,
    }
}
