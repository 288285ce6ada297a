/*
 * Builds a three-entry menu of difficulty levels for one challenge. When an entry is chosen, it
 * pushes a level selection screen for the matching challenge variant. The challenge name passed to
 * the constructor is kept in a field. Each handler prefixes that name with a difficulty tag, so
 * the level screen receives the combined name rather than the plain one. Each new screen is added
 * for the player whose input raised the Selected event.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
#endregion

namespace AvaGlide
{
    /// <summary>
    /// The difficulty screen lets the user pick the difficulty of a
    /// challenge before moving on to the level selection.
    /// </summary>
    class DifficultyMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DifficultyMenuScreen(string challengeName)
            : base("Select Difficulty")
        {
            this.challengeName = challengeName;
            droppedEntries = 0;

            // Create our menu entries.
            MenuEntry noviceEntry = new MenuEntry("Novice", "Play the Novice course.",true,true,false);
            MenuEntry intermediateEntry = new MenuEntry("Intermediate", "Play the Intermediate course.",true,true,false);
            MenuEntry professionalEntry = new MenuEntry("Professional", "Play the Pro course.",true,true,false);

            // Hook up menu event handlers.
            noviceEntry.Selected += NoviceMenuEntrySelected;
            intermediateEntry.Selected += IntermediateMenuEntrySelected;
            professionalEntry.Selected += ProfessionalMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(noviceEntry);
            MenuEntries.Add(intermediateEntry);
            MenuEntries.Add(professionalEntry);

            SelectStartingEntry();
        }

        void NoviceMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // With challengeName "Ring Rush" the string passed on is "Nov Ring Rush", the same
            // form ChallengeManager uses as keys in its name tables.
            ScreenManager.AddScreen(new LevelSelectMenuScreen("Nov " + challengeName), e.PlayerIndex);
        }

        void IntermediateMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelSelectMenuScreen("Int " + challengeName), e.PlayerIndex);
        }

        void ProfessionalMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelSelectMenuScreen("Pro " + challengeName), e.PlayerIndex);
        }

        /// <summary>
        /// Set once in the constructor and read by all three handlers, which add no separator of
        /// their own, so the trailing space in each tag is the only gap.
        /// </summary>
        private string challengeName;
    }
}
