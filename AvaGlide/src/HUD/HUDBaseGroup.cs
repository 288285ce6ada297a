using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide.HUD
{
    /// <summary>
    /// A BaseHUD that can contain multiple elements, which will propagate updates and draws to said elements.
    /// </summary>
    internal class HUDBaseGroup : HUDBase
    {
        private List<HUDBase> hudElements = new List<HUDBase >();

        public HUDBaseGroup()
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Calculates and caches this group's position, then refreshes the cached positions of its elements.
        /// </summary>
        public override Microsoft.Xna.Framework.Vector2 CalculateGlobalPosition()
        {
            // Keep only one instance of the recursion buried a few layers deep in child class code
            StaticGlobalPosition = base.CalculateGlobalPosition();

            foreach (HUDBase element in hudElements)
            {
                // Nested groups recurse through this same override, so one call refreshes the
                // whole subtree.
                element.StaticGlobalPosition = element.CalculateGlobalPosition();
            }

            return StaticGlobalPosition;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            foreach (HUDBase element in hudElements)
            {
                element.Update(gameTime, updateInfo);
            }

            base.Update(gameTime, updateInfo);
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Children are skipped when the group is hidden, even if their own flag says visible.
            if (Visible == false)
            {
                return;
            }

            foreach (HUDBase element in hudElements)
            {
                element.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        public void AddElement(HUDBase element)
        {
            // Setting Parent before adding recomputes the element's cached position relative to
            // this group.
            element.Parent = this;
            hudElements.Add(element);
        }

        public void RemoveElement(HUDBase element)
        {
            element.Parent = null;
            hudElements.Remove(element);
        }

        public void RemoveAllElements()
        {
            foreach (HUDBase element in hudElements)
            {
                // Detaching children also recalculates their cached positions back to unparented
                // coordinates.
                element.Parent = null;
            }
            hudElements.Clear();
        }
    }
}
