/*
 * Defines the shared base for HUD elements. Each element holds a rectangle, an origin and
 * horizontal and vertical alignment, and turns them into an upper-left screen position offset by
 * its parent's position. That position is cached in staticGlobalPosition and refreshed by the
 * setters of Parent, Rect, Origin, HAlign and VAlign, so changing those through their properties
 * keeps the cache current. GetGlobalPosition either returns the cache or recomputes it, depending
 * on StaticPosition. Visibility and alpha are likewise inherited down the parent chain, and static
 * helpers spread a number across single-character text elements, dimming the leading zeros.
 */
using Microsoft.Xna.Framework.Content;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    internal class HUDBase
    {
        public enum VAlignment
        {
            Top,
            Centered,
            Bottom
        }

        public enum HAlignment
        {
            Left,
            Centered,
            Right
        }

        // Depths are encoded such that shallower things are *smaller*, and they draw back to front
        public enum DrawDepth
        {
            Background,
            Line,
            Icon,
            Compass,
            CompassMarker,
            HugeNumberOutline,
            HugeNumber,
            LargeText,
            LargeNumberOutline,
            LargeNumber,
            MediumTextOutline,
            MediumText,
            MediumNumber,
            SmallText,
            SmallNumber,
            TinyText,
            TitleTextOutline,
            TitleText,
            TextShadow = TitleTextOutline
        }

        /// <summary>
        /// Defined to make creating a bunch of elements easier.
        /// </summary>
        public static float[] drawDepths = { .05f, .1f, .15f, .2f, .25f, .3f, .35f, .4f, .45f, .5f, .55f, .6f, .65f, .7f, .75f, .8f, .85f, .9f };

        /// <summary>
        /// Subclasses set this from their constructor argument; HUDChallengeStars uses it to choose
        /// between its full-screen and split-screen positions.
        /// </summary>
        protected ViewportLocation viewLocation;

        // The general purpose HUDManager
        protected HUDManager hudManager = HUDManager.Instance;

        /// <summary>
        /// The enclosing element, if any; HUDBaseGroup.AddElement assigns it and RemoveElement
        /// clears it, and position, visibility and alpha all read through this link.
        /// </summary>
        private HUDBase parent;

        /// <summary>
        /// Alpha and color for placeholder leading zeros, so they show faintly behind the real
        /// digits.
        /// </summary>
        protected static readonly float inactiveAlpha = 0.1f;
        protected static readonly Microsoft.Xna.Framework.Color inactiveColor = Microsoft.Xna.Framework.Color.White;
        protected static readonly Microsoft.Xna.Framework.Color dangerColor = new Microsoft.Xna.Framework.Color(0xff, 0x60, 0x60);

        protected DrawDepth renderDepth;

        private bool visible = true;
        private float alpha = 1.0f;

        private Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle(0, 0, 0, 0);
        private Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(0, 0);

        private HAlignment hAlign = HAlignment.Left;
        private VAlignment vAlign = VAlignment.Top;

        /// <summary>
        /// When true, GetGlobalPosition returns the cached staticGlobalPosition instead of walking
        /// the parent chain on each call, so it is only as fresh as the last setter or explicit
        /// refresh.
        /// </summary>
        private bool staticPosition = true;
        private Microsoft.Xna.Framework.Vector2 staticGlobalPosition = new Microsoft.Xna.Framework.Vector2(0, 0);

        public ViewportLocation ViewLocation
        {
            get
            {
                return viewLocation;
            }
        }

        public HUDBase Parent
        {
            get
            {
                return parent;
            }

            // Reparenting changes the offset added in CalculateGlobalPosition, so the cache is
            // recomputed immediately.
            set
            {
                parent = value;
                staticGlobalPosition = CalculateGlobalPosition();
            }
        }

        public bool Visible
        {
            get
            {
                // If the parent is non-existant, the parent is visible
                if (parent == null)
                {
                    return visible;
                }
                else
                {
                    // If both the parent and object are visible, the overall thing is visible
                    return visible && parent.Visible;
                }
            }
            set
            {
                visible = value;
            }
        }

        /// <summary>
        /// Example: an element at 0.5 alpha inside a group at 0.5 reports 0.25.
        /// </summary>
        public float Alpha
        {
            get
            {
                // If the parent is non-existant, only this element's alpha applies
                if (parent == null)
                {
                    return alpha;
                }
                else
                {
                    // The overall alpha is this element's alpha scaled by the parent's
                    return alpha * parent.Alpha;
                }
            }

            set
            {
                alpha = value;
            }
        }

        public Microsoft.Xna.Framework.Rectangle Rect
        {
            get
            {
                return rect;
            }

            set
            {
                rect = value;
                staticGlobalPosition = CalculateGlobalPosition();
            }
        }

        public Microsoft.Xna.Framework.Vector2 Origin
        {
            get
            {
                return origin;
            }

            set
            {
                origin = value;
                staticGlobalPosition = CalculateGlobalPosition();
            }
        }

        public HAlignment HAlign
        {
            get
            {
                return hAlign;
            }

            set
            {
                hAlign = value;
                staticGlobalPosition = CalculateGlobalPosition();
            }
        }

        public VAlignment VAlign
        {
            get
            {
                return vAlign;
            }

            set
            {
                vAlign = value;
                staticGlobalPosition = CalculateGlobalPosition();
            }
        }

        public bool StaticPosition
        {
            get
            {
                return staticPosition;
            }

            set
            {
                staticPosition = value;
            }
        }

        /// <summary>
        /// HUDBaseGroup and HUDPanel write this directly when they refresh their children's cached
        /// positions; setting it does not change Rect or the alignment.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 StaticGlobalPosition
        {
            get
            {
                return staticGlobalPosition;
            }

            set
            {
                staticGlobalPosition = value;
            }
        }

        public DrawDepth RenderDepth
        {
            get
            {
                return renderDepth;
            }

            set
            {
                renderDepth = value;
            }
        }

        /// <summary>
        /// Computes the initial cached position from the default zero rectangle and origin;
        /// subclasses then move the element through the position setters.
        /// </summary>
        protected HUDBase()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Prep the elements
            staticGlobalPosition = CalculateGlobalPosition();
        }


        public virtual void Update(Microsoft.Xna.Framework.GameTime gameTime, HUDUpdateInfo updateInfo)
        {
        }

        public virtual void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        /// <summary>
        /// Routine to messily break strings into their component digits.
        /// </summary>
        protected static void IntegerToDigits(HUDBaseText[] digits, int val, Microsoft.Xna.Framework.Color currentActiveColor, float activeAlpha)
        {
            // Clamps into the range of the IntStrings table so the lookup below stays inside it:
            // negative values show as 0, and values at or past the table's length show as its last
            // entry.
            int intVal = (int)Microsoft.Xna.Framework.MathHelper.Clamp(val
                , 0, StringManager.Instance.IntStrings.Length - 1);

            string str = StringManager.Instance.IntStrings[intVal];

            StringToDigits(digits, str, currentActiveColor, activeAlpha);
        }

        /// <summary>
        /// Right-aligns str in digits, padding the leading slots with dim inactive zeros and
        /// filling the tail with the characters. Example with five slots and "42": slots 0 to 2
        /// become faint "0", slot 3 becomes "4" and slot 4 becomes "2", the last two in the active
        /// color and alpha. Each character must be a decimal digit, because it is turned into an
        /// index into IntStrings.
        /// </summary>
        protected static void StringToDigits(HUDBaseText[] digits, string str, Microsoft.Xna.Framework.Color currentActiveColor, float activeAlpha)
        {
            int outSpot = 0;

            // By default, set the text to zero
            for (; outSpot < digits.Length - str.Length; outSpot++)
            {
                digits[outSpot].Text = "0";
                digits[outSpot].Alpha = HUDBase.inactiveAlpha;
                digits[outSpot].Color = HUDBase.inactiveColor;
            }

            // Check for special case 0
            if (str.Length == 1 && str[0] == '0')
            {
                // A value of zero is shown entirely in the inactive style, including the last
                // slot, rather than as a single active 0.
                digits[digits.Length - 1].Text = "0";
                digits[digits.Length - 1].Alpha = HUDBase.inactiveAlpha;
                digits[digits.Length - 1].Color = HUDBase.inactiveColor;
                return;
            }

            for (int spot = 0; spot < str.Length; spot++, ++outSpot)
            {
                digits[outSpot].Text = StringManager.Instance.IntStrings[str[spot] - '0'];
                digits[outSpot].Alpha = activeAlpha;
                digits[outSpot].Color = currentActiveColor;
            }
        }

        public virtual void SetArea(Microsoft.Xna.Framework.Rectangle area)
        {
            Rect = area;
        }
        
        /// <summary>
        /// The position is truncated to whole pixels, while the width and height come straight from
        /// Rect.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle GetGlobalRectangle()
        {
            Microsoft.Xna.Framework.Vector2 globalPosition = GetGlobalPosition();
            return new Microsoft.Xna.Framework.Rectangle((int)globalPosition.X, (int)globalPosition.Y, Rect.Width, Rect.Height);
        }

        /// <summary>
        /// With StaticPosition false, the chain is recomputed on every call, which picks up a
        /// parent that moved without refreshing this element's cache.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetGlobalPosition()
        {
            if (StaticPosition == true)
            {
                return StaticGlobalPosition;
            }
            else
            {
                return CalculateGlobalPosition();
            }
        }

        /// <summary>
        /// Uses the position, width/height, horizontal/vertical alignment to calculate its global upper-left hand position.
        /// </summary>
        public virtual Microsoft.Xna.Framework.Vector2 CalculateGlobalPosition()
        {
            // Alignment is measured from the anchor Rect.X + Origin.X, Rect.Y + Origin.Y. Example:
            // Rect.X 100, width 41 and origin 0 give 100 for Left, 80 for Centered (41 / 2 is
            // integer division, giving 20) and 59 for Right.
            Microsoft.Xna.Framework.Vector2 upperLeft = new Microsoft.Xna.Framework.Vector2(Rect.X + Origin.X, Rect.Y + Origin.Y);

            // Horizontal alignment
            switch (HAlign)
            {
                case HAlignment.Centered:
                    upperLeft.X = upperLeft.X - Rect.Width / 2;
                    break;
                case HAlignment.Right:
                    upperLeft.X = upperLeft.X - Rect.Width;
                    break;
                case HAlignment.Left:
                    break;
            }

            switch (VAlign)
            {
                case VAlignment.Centered:
                    upperLeft.Y = upperLeft.Y - Rect.Height / 2;
                    break;
                case VAlignment.Bottom:
                    upperLeft.Y = upperLeft.Y - Rect.Height;
                    break;
                case VAlignment.Top:
                    break;
            }

            // Recursively apply the parent's global position
            if (parent != null)
            {
                // This calls the parent's GetGlobalPosition, so a parent with StaticPosition true
                // contributes its cached value rather than a fresh one.
                upperLeft += parent.GetGlobalPosition();
            }

            return upperLeft;
        }
    }
}
