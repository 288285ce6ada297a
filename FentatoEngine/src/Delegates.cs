using Microsoft.Xna.Framework;

namespace Fentato.Engine
{
    #region Sound

    /// <summary>
    /// Returns where a sound is now; read again every frame while the sound plays.
    /// </summary>
    public delegate Vector3 GetSoundPositionCallback();

    /// <summary>
    /// Returns how fast a sound's emitter or listener moves now, for doppler.
    /// </summary>
    public delegate Vector3 GetSoundVelocityCallback();

    /// <summary>
    /// Returns the current value of an ambient cue's variable.
    /// </summary>
    public delegate float GetSoundVariableValueCallback();

    #endregion

    #region Cameras and Rendering

    /// <summary>
    /// Returns the point a ZoomCamera zooms toward.
    /// </summary>
    public delegate Vector3 GetFocusPositionCallback();

    /// <summary>
    /// Draws what SunBurn doesn't, with the camera's matrices, inside the 3D frame.
    /// </summary>
    public delegate void DrawNonSunBurnObjects(Matrix view, Matrix projection);

    /// <summary>
    /// Draws what SunBurn doesn't, inside the 2D frame.
    /// </summary>
    public delegate void Draw2DNonSunBurnObjects(GameTime gameTime, Camera2D camera);

    #endregion

    #region High Scores and Storage

    /// <summary>
    /// Raised after the high-score tables changed.
    /// </summary>
    public delegate void HighscoresChanged(HighscoreComponent sender);

    /// <summary>
    /// Takes one score read from storage. May run on the storage thread.
    /// </summary>
    public delegate HighscoreComponent.ScoreAdded AddScoreCallback(Highscore score);

    /// <summary>
    /// Takes one ghost read from storage; true when it was kept. May run on the storage thread.
    /// </summary>
    public delegate bool AddGhostCallback(string eventName, string gamer, byte[] ghost, long score, bool isGlobal, bool isLocal);

    /// <summary>
    /// Called once an asynchronous load has finished.
    /// </summary>
    public delegate void AsynchLoadCallback(bool success);

    /// <summary>
    /// Called once an asynchronous save has finished.
    /// </summary>
    public delegate void AsynchSaveCallback(bool success);

    #endregion
}
