/*
 * Keeps a short per-player history of glider positions and velocities in a two-player split-screen
 * challenge, so that a crashed player can pick a recent point and respawn from it. It also drives
 * each player's speed and respawn-countdown HUDs and the shared challenge state. Samples enter
 * through UpdateLatestPhysicState, which holds one sample pending and commits the previous one
 * into a three-slot ring buffer. OnGliderCrashed commits or drops that pending sample, selects the
 * newest stored slot and puts the player into a waiting state, where the D-pad moves the selection
 * and A starts a one-second countdown. GetRespawnPositions then reads the selected slot, and the
 * combined state changes only once both players have finished.
 */
namespace AvaGlide.Gameplay
{
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Jitter;
using Jitter.Dynamics;

using Fentato.Engine;
using global::AvaGlide.HUD;
#endregion

/// <summary>
/// Base class for a challenge which two players can play in split screen mode.
/// </summary>
class BaseSplitChallenge : Challenge
{
#region Constants
/// <summary>
/// Slots in each player's ring buffer of stored positions and velocities; indices wrap from 2 back
/// to 0.
/// </summary>
private const int MAX_LATEST_PHYSIC_STATES = 3;
/// <summary>
/// Length in seconds of the countdown started when a waiting player presses A; UpdateHUDInfo also
/// measures elapsed countdown time from a literal 1.0, so the two must match.
/// </summary>
private const float RESPAWN_PAUSE_DURATION = 1.0f;
/// <summary>
/// Sentinel kept in respawnPauses while a crashed player is choosing a respawn point; any positive
/// value instead means the countdown is running.
/// </summary>
private const float RESPAWN_WAITING_FOR_PLAYER = -1.0f;
/// <summary>
/// A pending sample younger than this many seconds at crash time is dropped, so the player is not
/// respawned right next to the crash.
/// </summary>
const float MIN_TIME_BETWEEN_STATE_STORE_AND_CRASH = 3.0f;
#endregion

#region Fields
/// <summary>
/// Ring buffers indexed [player, slot]; the same slot in latestVelocities belongs to the same
/// sample.
/// </summary>
private Matrix[,] latestPositions = new Matrix[2,MAX_LATEST_PHYSIC_STATES];
private Vector3[,] latestVelocities = new Vector3[2,MAX_LATEST_PHYSIC_STATES];
private HUD.HUDSpeed[] speedHUDs;
protected HUD.HUDRespawnCountdown[] respawnHUDs;
protected ChallengeState[] playerStates = new ChallengeState[2];
protected HUDUpdateInfo[] updateInfos;
/// <summary>
/// Number of players sharing the split screen, which sizes the per-player arrays.
/// </summary>
protected int numPlayers = 2;
/// <summary>
/// Slot of the newest stored sample per player, or -1 before anything has been stored.
/// </summary>
int[] latestPhysicStateIndices = new int[2];
/// <summary>
/// Slot the crashed player has currently selected for respawn; -1 means no selection, and every new
/// stored sample resets it to -1.
/// </summary>
private int[] crashedPhysicStateIndex = new int[2];
private int[] oldestPhysicStateIndex = new int[2];
/// <summary>
/// Becomes true once a player's index has wrapped, meaning all three slots hold valid samples;
/// until then only slots 0 to latestPhysicStateIndices are valid.
/// </summary>
private bool[] filledPhysicStateBuffer = new bool[2];
private bool finished;
int[] previousMessageNumbers = new int[2];
/// <summary>
/// Per-player respawn timer: positive while counting down, RESPAWN_WAITING_FOR_PLAYER while
/// choosing, zero or slightly negative when flying.
/// </summary>
private float[] respawnPauses = new float[2];
/// <summary>
/// One-deep delay stage per player: the newest sample waits here and is committed only when the
/// next sample arrives or a crash happens. A pendingTimes value of zero means nothing is pending.
/// </summary>
private Matrix[] pendingLatestPositions = new Matrix[2];
private Vector3[] pendingLatestVelocities = new Vector3[2];
private float[] pendingTimes = new float[2];
#endregion

#region Properties
public bool Finished
{
    get { return finished; }
}
#endregion

#region Initialization
/// <summary>
/// Constructor.
/// </summary>
/// <param name="challengeManager">Instance of ChallengeManager.</param>
/// <param name="name">Name of the challenge.</param>
/// <param name="worldName">Name of the world this challenge takes place in.</param>
public BaseSplitChallenge(ChallengeManager challengeManager, string name, string worldName)
    : base(challengeManager, name, worldName)
{
    for (int i = 0; i < 2; i++)
    {
        playerStates[i] = ChallengeState.PreGame;
        latestPhysicStateIndices[i] = -1;
        crashedPhysicStateIndex[i] = -1;
        previousMessageNumbers[i] = -1;
    }
}
#endregion

#region Splitting
protected void UpdateLatestPhysicState(GameTime gameTime, int player, Matrix position, Vector3 velocity)
{
    // No samples are taken while the player is choosing a respawn point or counting down, so the
    // buffer keeps the choices being browsed.
    if (IsRespawning(player))
    {
        return;
    }
    
    // Commits the previous sample before replacing it. For example, with samples A, B and C
    // arriving in turn, A is stored when B arrives and B is stored when C arrives, while C stays
    // pending.
    if (pendingTimes[player] > 0.0f)
    {
        StorePhysicState(
            player,
            pendingLatestPositions[player],
            pendingLatestVelocities[player]);
    }

    // The time of the sample is kept so that InitPhysicState can tell how old it is when a crash
    // happens.
    pendingTimes[player] = (float)gameTime.TotalGameTime.TotalSeconds;
    pendingLatestPositions[player] = position;
    pendingLatestVelocities[player] = velocity;
}

private void StorePhysicState(int player, Matrix position, Vector3 velocity)
{
    // Calculate the new physic state index.
    latestPhysicStateIndices[player]++;
    // Wraps the write position. For example, a third store moves the index from 2 to 3, which
    // becomes 0, and marks the buffer full, so the fourth sample overwrites slot 0.
    if (latestPhysicStateIndices[player] >= MAX_LATEST_PHYSIC_STATES)
    {
        latestPhysicStateIndices[player] = 0;
        filledPhysicStateBuffer[player] = true;
    }

    // Update the old physic state index.
    if (filledPhysicStateBuffer[player])
    {
        oldestPhysicStateIndex[player] = latestPhysicStateIndices[player] + 1;
    }

    // Update the state.
    int index = latestPhysicStateIndices[player];
    latestPositions[player, index] = position;
    latestVelocities[player, index] = velocity;

    // Reset the crashed state.
    crashedPhysicStateIndex[player] = -1;
}

protected void GetReInitPhysicState(int player, out Matrix? position, out Vector3? velocity)
{
    // When no slot is selected (-1), slot 0 is used instead, which holds the first sample stored
    // since the last Reset or the fourth sample onward after wrapping.
    int index = crashedPhysicStateIndex[player];
    if (index < 0 || index >= MAX_LATEST_PHYSIC_STATES)
    {
        index = 0;
    }

    position = latestPositions[player, index];
    velocity = latestVelocities[player, index];
}

private void InitPhysicState(GameTime gameTime, int player)
{
    if (pendingTimes[player] > 0.0f)
    {
        // Commits the pending sample only if it is more than three seconds old, or if nothing has
        // been stored yet, so that there is always at least one respawn point. Either way the
        // pending sample is then cleared.
        if (((float)gameTime.TotalGameTime.TotalSeconds - pendingTimes[player]) > MIN_TIME_BETWEEN_STATE_STORE_AND_CRASH ||
            latestPhysicStateIndices[player] == -1) // Always store at least 1 physic state before crash.
        {
            StorePhysicState(
                player,
                pendingLatestPositions[player],
                pendingLatestVelocities[player]);
        }
        
        pendingTimes[player] = 0.0f;
    }
    // The newest stored slot becomes the first choice offered to the crashed player.
    crashedPhysicStateIndex[player] = latestPhysicStateIndices[player];
}

private void IncrementPhysicState(int player)
{
    crashedPhysicStateIndex[player] += 1;
    // Wraps the selection forward over the valid slots. With the buffer not yet full and latest=1,
    // the selection goes 0, 1, 0. With a full buffer it goes 0, 1, 2, 0 regardless of where the
    // newest sample is.
    if (!filledPhysicStateBuffer[player] && crashedPhysicStateIndex[player] > latestPhysicStateIndices[player] ||
        filledPhysicStateBuffer[player] && crashedPhysicStateIndex[player] >= MAX_LATEST_PHYSIC_STATES)
    {
        crashedPhysicStateIndex[player] = 0;
    }
}
    

private void DecrementPhysicState(int player)
{
    crashedPhysicStateIndex[player] -= 1;
    // Wraps the selection backward. A full buffer goes from slot 0 to slot 2; otherwise it goes to
    // the newest valid slot.
    if (crashedPhysicStateIndex[player] < 0)
    {
        if (filledPhysicStateBuffer[player])
        {
            crashedPhysicStateIndex[player] = MAX_LATEST_PHYSIC_STATES - 1;
        }
        else
        {
            crashedPhysicStateIndex[player] = latestPhysicStateIndices[player];
        }
    }
}
#endregion

#region Content
/// <summary>
/// Load any content.
/// </summary>
/// <param name="content">Content manager.</param>
public override void LoadContent(ContentManager content)
{
}

public virtual void LoadCollisionContent(ContentManager content, RigidBody[] gliderBodies)
{
}

/// <summary>
/// Load HUD content.
/// </summary>
public override void LoadHUDContent()
{
    // Speed HUD.
    speedHUDs = new HUD.HUDSpeed[2];
    respawnHUDs = new HUD.HUDRespawnCountdown[2];
    for (int i=0; i<2; i++)
    {
        // Player 0's HUDs are placed in the top viewport and player 1's in the bottom one.
        ViewportLocation location = (i == 0 ? ViewportLocation.TopLeft : ViewportLocation.BottomLeft);
        speedHUDs[i] = new HUD.HUDSpeed(location);
        respawnHUDs[i] = new HUD.HUDRespawnCountdown(location);
        // These elements are registered with the shared HUDManager, so Unload has to remove them
        // before nulling the arrays.
        HUDManager.Instance.AddElement(speedHUDs[i]);
        HUDManager.Instance.AddElement(respawnHUDs[i]);
    }
    base.LoadHUDContent();
}

/// <summary>
/// Unload any content as it is not needed.
/// </summary>
public override void Unload()
{
    for (var i = 0; i < 2; i++)
    {
        HUDManager.Instance.RemoveElement(speedHUDs[i]);
        HUDManager.Instance.RemoveElement(respawnHUDs[i]);
    }
    speedHUDs = null;
    respawnHUDs = null;
    
    base.Unload();
}

/// <summary>
/// Reset the challenge.
/// </summary>
/// <param name="quickReset">If a quick reset is required then this will be true.</param>
public override void Reset(bool quickReset)
{
    // Restores the per-player bookkeeping to its post-constructor values and clears timers and
    // pending samples. Stored matrices are not wiped, but with the indices reset they are only
    // reachable through the slot-0 fallback.
    finished = false;
    for (int i = 0; i < 2; i++)
    {
        playerStates[i] = ChallengeState.PreGame;
        latestPhysicStateIndices[i] = -1;
        crashedPhysicStateIndex[i] = -1;
        oldestPhysicStateIndex[i] = 0;
        previousMessageNumbers[i] = -1;
        respawnPauses[i] = 0.0f;
        filledPhysicStateBuffer[i] = false;
        pendingTimes[i] = 0.0f;
    }
    base.Reset(quickReset);
}
#endregion

#region Update
/// <summary>
/// Update the challenge.
/// </summary>
/// <param name="controllingPlayers">Indices of player controlling paraglider.</param>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
/// <param name="gliderVelocities">Velocities of paragliders.</param>
/// <param name="gliderTransforms">Transformations of paragliders.</param>
public void Update(
    PlayerIndex[] controllingPlayers,
    GameTime gameTime,
    Vector3[] gliderVelocities,
    Matrix[] gliderTransforms,
    Vector3[] previousGliderPositions,
    RigidBody[] gliderBodies,
    bool[] actionsPressed)
{
    // Dispatches on the current state; elapsedTime grows only while the challenge is InProgress.
    switch (currentState)
    {
    case ChallengeState.PreGame:
        PreGame(gameTime, gliderVelocities, gliderTransforms, gliderBodies);
        break;
    case ChallengeState.InProgress:
        elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
        InProgress(
            gameTime,
            gliderVelocities,
            gliderTransforms,
            previousGliderPositions,
            gliderBodies,
            actionsPressed);
        break;
    case ChallengeState.Failed:
        Failed(gameTime, actionsPressed, gliderTransforms);
        break;
    case ChallengeState.Completed:
        Completed(
            controllingPlayers,
            gameTime,
            actionsPressed,
            gliderTransforms);
        break;
    }
}

#region Input handling
public virtual bool OnGliderCrashed(
    GameTime gameTime,
    int player,
    out Matrix? reInitTransform,
    out Vector3? reinitVelocity)
{
    // A crash counts only while the challenge is InProgress; otherwise both outputs are null and
    // false is returned.
    if (currentState == ChallengeState.InProgress)
    {
        InitPhysicState(gameTime, player);
        GetReInitPhysicState(player, out reInitTransform, out reinitVelocity);

        // Start a respawn countdown, and pause the game.
        respawnHUDs[player].ShowPrompt(filledPhysicStateBuffer[player] || latestPhysicStateIndices[player] > 0);
        // Sets the waiting sentinel, which makes IsRespawning true and pauses sampling until the
        // player confirms.
        respawnPauses[player] = RESPAWN_WAITING_FOR_PLAYER;

        // Hide the flying HUD.
        ShowFlyingHUD(false, player);
        return true;
    }

    reInitTransform = null;
    reinitVelocity = null;
    return false;
}
#endregion
#endregion

#region Logic
protected virtual void UpdateCompletionState()
{
    if (CurrentState == ChallengeState.InProgress)
    {
        // The combined state changes only when both players are done. Both failed gives Failed,
        // any other mix of Failed and Completed gives Completed, and if either player is still
        // playing nothing changes.
        if (playerStates[0] == ChallengeState.Failed && playerStates[1] == ChallengeState.Failed)
        {
            CurrentState = ChallengeState.Failed;
        }
        else if (playerStates[0] == ChallengeState.Failed && playerStates[1] == ChallengeState.Completed)
        {
            CurrentState = ChallengeState.Completed;
        }
        else if (playerStates[0] == ChallengeState.Completed && playerStates[1] == ChallengeState.Failed)
        {
            CurrentState = ChallengeState.Completed;
        }
        else if (playerStates[0] == ChallengeState.Completed && playerStates[1] == ChallengeState.Completed)
        {
            CurrentState = ChallengeState.Completed;
        }
    }
}

/// <summary>
/// Update HUD information.
/// </summary>
/// <param name="updateInfos">Array used to retrieve relevant information.</param>
/// <param name="cameras">Array of each player's camera.</param>
public virtual void UpdateHUDInfo(HUDUpdateInfo[] updateInfos, BaseCamera[] cameras)
{
    this.updateInfos = updateInfos;
    if (CurrentState == ChallengeState.InProgress)
    {
        for (int i=0; i<2; i++)
        {
            // Only a running countdown shows messages; the waiting state (-1) does not.
            if (respawnPauses[i] > 0.0f)
            {
                var messageNumber = previousMessageNumbers[i];

                bool playSound = false;
                // Converts elapsed countdown time (1 - pause) into whole TIME_PER_MESSAGE steps,
                // offset by 2 into spawnMessages, then clamps the result to the last entry.
                messageNumber = (int)((1.0f - respawnPauses[i]) / TIME_PER_MESSAGE) + 2;

                if (messageNumber >= spawnMessages.Length)
                {
                    messageNumber = spawnMessages.Length - 1;
                }

                // Time spent inside the current message, clamped to one message length, so
                // spawnMessageSize grows from 0 to 1 across each message.
                float messageTime = 1.0f - respawnPauses[i] - ((messageNumber - 2) * TIME_PER_MESSAGE);
                messageTime = MathHelper.Clamp(messageTime, 0, TIME_PER_MESSAGE);
                updateInfos[i].spawnMessageSize = messageTime / TIME_PER_MESSAGE;
                updateInfos[i].spawnMessage = spawnMessages[messageNumber];
                // The cue plays only when the message index changes, so each message sounds once
                // rather than every frame.
                playSound = messageNumber != previousMessageNumbers[i];
                previousMessageNumbers[i] = messageNumber;

                if (playSound)
                {
                    SoundManager.Instance.PlayCue(spawnSounds[messageNumber]);
                }
            }
        }
    }
}

public virtual void SetPlayerScore(
    int player,
    Highscore highscore)
{
}

/// <summary>
/// Pre-game state.
/// It is waiting for the player to begin all the action.
/// </summary>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
protected virtual void PreGame(
    GameTime gameTime,
    Vector3[] gliderVelocities,
    Matrix[] gliderTransforms,
    RigidBody[] gliderBodies)
{
    // Init physic state.
    if (latestPhysicStateIndices[0] == -1)
    {
        UpdateLatestPhysicState(
            gameTime,
            0,
            gliderTransforms[0],
            gliderVelocities[0]);
        UpdateLatestPhysicState(
            gameTime,
            1,
            gliderTransforms[1],
            gliderVelocities[1]);
    }
}

/// <summary>
/// Challenge in progress.
/// This is where the action happens.
/// </summary>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
protected virtual void InProgress(
    GameTime gameTime,
    Vector3[] gliderVelocities,
    Matrix[] gliderTransforms,
    Vector3[] previousGliderPositions,
    RigidBody[] gliderBodies,
    bool[] actionsPressed)
{
    // Pausing
    for (int i = 0; i < 2; i++)
    {
        // Counts the countdown down by frame time. Crossing below zero ends the countdown and
        // restores the speed HUD, after which IsRespawning is false and sampling resumes.
        if (respawnPauses[i] > 0.0f)
        {
            respawnPauses[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (respawnPauses[i] < 0.0f)
            {
                respawnHUDs[i].EndCountdown();
                ShowFlyingHUD(true, i);
            }
        }
        else if (respawnPauses[i] == RESPAWN_WAITING_FOR_PLAYER)
        {
            // Only one of left, right or A is handled per frame, checked in that order on the
            // player's own controller.
            if (InputManager.Instance.IsNewButtonPress(Buttons.DPadLeft, GamerManager.Instance.GetPlayerController(i)))
            {
                DecrementPhysicState(i);
            }
            else if (InputManager.Instance.IsNewButtonPress(Buttons.DPadRight, GamerManager.Instance.GetPlayerController(i)))
            {
                IncrementPhysicState(i);
            }
            else if (InputManager.Instance.IsNewButtonPress(Buttons.A, GamerManager.Instance.GetPlayerController(i)))
            {
                // Starts the one-second countdown from the currently selected slot; the selection
                // itself is read through GetRespawnPositions.
                respawnPauses[i] = RESPAWN_PAUSE_DURATION;
                respawnHUDs[i].StartCountdown();
            }
        }
    }
}

/// <summary>
/// Failed state.
/// Challenge has been failed.
/// </summary>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
/// <param name="gliderTransforms">Transformations of paragliders.</param>
protected virtual void Failed(
    GameTime gameTime,
    bool[] actionsPressed,
    Matrix[] gliderTransforms)
{
    // A press by either player ends the finished challenge.
    if (actionsPressed[0] || actionsPressed[1])
    {
        finished = true;
    }
}

/// <summary>
/// Completed state.
/// Challenge has been completed.
/// </summary>
/// <param name="controllingPlayers">Indices of player controlling paraglider.</param>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
/// <param name="gliderTransforms">Transformations of paragliders.</param>
protected virtual void Completed(
    PlayerIndex[] controllingPlayers,
    GameTime gameTime,
    bool[] actionsPressed,
    Matrix[] gliderTransforms)
{
    if (actionsPressed[0] || actionsPressed[1])
    {
        finished = true;
    }
}
#endregion

#region States
/// <summary>
/// Called whenever we exit InProgress state.
/// </summary>
protected override void OnExitInProgress()
{
    // Both countdown HUDs are stopped whenever InProgress is left, even if a player is still
    // mid-respawn.
    for (int i=0; i<2; i++)
    {
        respawnHUDs[i].EndCountdown();
    }
    base.OnExitInProgress();
}
#endregion

#region HUD
/// <summary>
/// Hides or shows only the given player's speed HUD; the overload below does it for both players
/// and also calls the base class.
/// </summary>
protected virtual void ShowFlyingHUD(bool show, int player)
{
    speedHUDs[player].Visible = show;
}

protected override void ShowFlyingHUD(bool show)
{
    for (int i=0; i<2; i++)
    {
        speedHUDs[i].Visible = show;
    }
    base.ShowFlyingHUD(show);
}
#endregion

#region Camera
public virtual void ShowObjectsForPlayer(int player, bool show)
{
}

public virtual GetFocusPositionCallback GetFocusPositionDelegate(int player)
{
    return null;
}
#endregion

#region Splitting
public virtual bool IsRespawning(int player)
{
    // True while the player is choosing (-1) or counting down (positive); outside InProgress it is
    // always false.
    return CurrentState == ChallengeState.InProgress &&
        (respawnPauses[player] > 0.0f || respawnPauses[player] == RESPAWN_WAITING_FOR_PLAYER);
}

public virtual void GetRespawnPositions(int player, out Matrix? respawnPosition, out Vector3? respawnVelocity)
{
    int respawnIndex = crashedPhysicStateIndex[player];

    // With no selection, the fallback is GetReInitPhysicState, which reads slot 0.
    if (respawnIndex == -1)
    {
        GetReInitPhysicState(player, out respawnPosition, out respawnVelocity);
    }
    else
    {
        respawnPosition = latestPositions[player, respawnIndex];
        respawnVelocity = latestVelocities[player, respawnIndex];
    }
}
#endregion
}
}
