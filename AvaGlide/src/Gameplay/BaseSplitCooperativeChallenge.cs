namespace AvaGlide.Gameplay
{
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Jitter.Dynamics;

using Fentato.Engine;
using global::AvaGlide.HUD;
#endregion

class BaseSplitCooperativeChallenge : BaseSplitChallenge
{
#region Fields
protected HUDValueAdded hudScoreAdded;
private float scoreBankedPerSecond;
protected long challengeScore;
private long challengeScoreBank;
#endregion

#region Properties
protected long ChallengeScoreBank
{
    get
    {
        return challengeScoreBank;
    }
}
#endregion

#region Session Management
/// <summary>
/// Add a score to the bank.
/// </summary>
/// <param name="score">Score to add to challenge score bank.</param>
public override void AddScoreToBank(long score)
{
    // Only positive amounts are shown on screen, but any amount, including negative, changes the
    // bank.
    if (score > 0)
    {
        hudScoreAdded.Show((int)score);
    }
    challengeScoreBank += score;
    if (hudScoreAdded != null)
    {
        // The drain rate is set so the whole current bank empties in the display time of the value
        // popup. Integer division by float is done in float; e.g. bank 1000 over 2 seconds gives
        // 500 per second.
        scoreBankedPerSecond = challengeScoreBank / hudScoreAdded.TOTAL_DISPLAY_TIME;
    }
}
#endregion
#region Initialization
/// <summary>
/// Constructor.
/// </summary>
/// <param name="challengeManager">Instance of ChallengeManager.</param>
/// <param name="name">Name of the challenge.</param>
/// <param name="worldName">Name of the world this challenge takes place in.</param>
public BaseSplitCooperativeChallenge(ChallengeManager challengeManager, string name, string worldName)
    : base(challengeManager, name, worldName)
{
    // Default drain rate until the first score is banked.
    scoreBankedPerSecond = 500;
}
#endregion

#region Content
/// <summary>
/// Load any content.
/// </summary>
/// <param name="content">Content manager.</param>
public override void LoadContent(ContentManager content)
{
    challengeScore = 0;
}

public override void LoadCollisionContent(ContentManager content, RigidBody[] gliderBodies)
{
}

/// <summary>
/// Load HUD content.
/// </summary>
public override void LoadHUDContent()
{
    hudScoreAdded = new HUDValueAdded(0, 0, HUDBase.HAlignment.Right, Color.Gold);
    HUDManager.Instance.AddElement(hudScoreAdded);
    base.LoadHUDContent();
}

/// <summary>
/// Unload any content as it is not needed.
/// </summary>
public override void Unload()
{
    HUDManager.Instance.RemoveElement(hudScoreAdded);
    hudScoreAdded = null;
    
    base.Unload();
}

/// <summary>
/// Reset the challenge.
/// </summary>
/// <param name="quickReset">If a quick reset is required then this will be true.</param>
public override void Reset(bool quickReset)
{
    challengeScore = 0;
    challengeScoreBank = 0;
    base.Reset(quickReset);
}
#endregion

#region Logic
/// <summary>
/// Challenge in progress.
/// This is where the action happens.
/// </summary>
/// <param name="gameTime">Provides a snapshot of timing values.</param>
protected override void InProgress(
    GameTime gameTime,
    Vector3[] gliderVelocities,
    Matrix[] gliderTransforms,
    Vector3[] previousGliderPositions,
    RigidBody[] gliderBodies,
    bool[] actionsPressed)
{
    // Remove score from bank
    if (challengeScoreBank > 0)
    {
        // At least 1 point moves per frame, so a small bank still drains even with a low rate or a
        // short frame.
        int score = (int)(scoreBankedPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds);
        score = Math.Max(score, 1);
        // Never takes more than the bank holds, so the bank does not go negative here.
        if (challengeScoreBank < score)
        {
            challengeScore += challengeScoreBank;
            challengeScoreBank = 0;
        }
        else
        {
            challengeScore += score;
            challengeScoreBank -= score;
        }
    }

    base.InProgress(
        gameTime,
        gliderVelocities,
        gliderTransforms,
        previousGliderPositions,
        gliderBodies,
        actionsPressed);
}
#endregion

#region HUD
protected override void ShowFlyingHUD(bool show)
{
    hudScoreAdded.Visible = show;
    base.ShowFlyingHUD(show);
}
#endregion

#region States
/// <summary>
/// Called whenever we exit InProgress state.
/// </summary>
protected override void OnExitInProgress()
{
    // Any points left in the bank are credited at once, so leaving the game state loses none of
    // them.
    if (challengeScoreBank > 0)
    {
        challengeScore += challengeScoreBank;
        challengeScoreBank = 0;
    }
    
    base.OnExitInProgress();
}

/// <summary>
/// Called whenever we enter Failed state.
/// </summary>
protected override void OnEnterFailed()
{
    // Co-op shows one shared entry, in slot 0, with a combined name. A failed run records no
    // bonus.
    updateInfos[0].multiPlayerScores[0] = updateInfos[0].challengeScore;
    updateInfos[0].multiPlayerBonusScores[0] = 0;
    updateInfos[0].multiPlayerNames[0] = GamerManager.Instance.CoopName();
    
    string countryAndChallengeName = null;
    // The short name is only built when the challenge has one; otherwise null goes to the results
    // screen.
    if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
    {
        countryAndChallengeName =
            ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
            WorldManager.Instance.ShortWorldNameList[worldName];
    }
    updateInfos[0].drawHUD = true;
    updateInfos[1].drawHUD = true;
    hudPostGame.Show(updateInfos[0], countryAndChallengeName);
    base.OnEnterFailed();
}

/// <summary>
/// Called whenever we enter Completed state.
/// </summary>
protected override void OnEnterCompleted()
{
    updateInfos[0].multiPlayerScores[0] = updateInfos[0].challengeScore;
    updateInfos[0].multiPlayerBonusScores[0] = updateInfos[0].bonusScore;
    updateInfos[0].multiPlayerNames[0] = GamerManager.Instance.CoopName();
    
    string countryAndChallengeName = null;
    if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
    {
        countryAndChallengeName =
            ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
            WorldManager.Instance.ShortWorldNameList[worldName];
    }
    updateInfos[0].drawHUD = true;
    updateInfos[1].drawHUD = true;
    hudPostGame.Show(updateInfos[0], countryAndChallengeName);
    base.OnEnterCompleted();
}
#endregion
}
}
