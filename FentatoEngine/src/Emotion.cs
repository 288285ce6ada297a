namespace Fentato.Engine
{
    /// <summary>
    /// Faces an AvatarEmotion can show. The first three are the everyday moods a pilot picks from
    /// at random.
    /// </summary>
    public enum Emotion
    {
        Neutral,
        Happy,
        Excited,
        Angry,
        Sad,
        Frightened,
        Dazed,

        First = Neutral,
        Crashed = Dazed,
    }
}
