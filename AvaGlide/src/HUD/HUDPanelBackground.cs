using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Fentato.Engine;
using SpriteSheetRuntime;

namespace AvaGlide.HUD
{
	/// <summary>
	/// A panel background built from nine sprite pieces that stretch to fill an area.
	/// </summary>
	class HUDPanelBackground : HUDBaseGroup
	{
		#region Variables

		// Textures
		/// <summary>
		/// Texture for the panel background sprite sheet.
		/// </summary>
		static SpriteSheet panelTextures;

		/// <summary>
		/// Panel background texture names.
		/// </summary>
		static string[] panelTextureNames = new string[] 
		{
			"panel_tl","panel_t","panel_tr",
			"panel_l","panel_c","panel_r",
			"panel_bl","panel_b","panel_br"
		};

		/// <summary>
		/// Panel background graphics.
		/// </summary>
		HUDBaseGraphic[] panelGraphics;

		/// <summary>
		/// The width of our panel components.
		/// </summary>
		int panelPieceWidth;

		/// <summary>
		/// The height of our panel components.
		/// </summary>
		int panelPieceHeight;

		#endregion

		#region Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public HUDPanelBackground()
		{
			// LoadContent must have run before any panel is constructed, because the pieces read
			// the static sprite sheet.
			Initialize();
		}

		/// <summary>
		/// Load and populate the panel pieces.
		/// </summary>
		private void Initialize()
		{
			// Panels are drawn semi-transparent by default.
			Alpha = 0.75f;

			panelGraphics = new HUDBaseGraphic[9];
			for (int i = 0; i < 9; i++)
			{
				// The index order matches panelTextureNames: corners at 0, 2, 6 and 8, edges at 1,
				// 3, 5 and 7, and the centre at 4.
				panelGraphics[i] = new HUDBaseGraphic(panelTextures.Texture, panelTextures.SourceRectangle(panelTextureNames[i]));
				panelGraphics[i].RenderDepth = DrawDepth.Background;
				AddElement(panelGraphics[i]);
			}

			// We do this so we can reuse the source rectangle.
			panelPieceWidth = panelGraphics[0].SourceRect.Width;
			// All pieces are sized from the top-left corner, so every piece in the sheet is
			// assumed to share its dimensions.
			panelPieceHeight = panelGraphics[0].SourceRect.Height;
		}

		/// <summary>
		/// Sets the relevant textures, used when loading and reloading textures
		/// </summary>
		/// <param name="content"></param>
		public static void LoadContent(ContentManager content)
		{
			panelTextures = content.Load<SpriteSheet>("Textures/HUD/SpriteSheet");
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the defined area for the object to be drawn in, allowing for borders to automatically be set.
		/// </summary>
		/// <param name="area"></param>
		public override void SetArea(Rectangle area)
		{
			// Piece areas are set relative to the panel, with alignment deciding which point the
			// X/Y anchor marks.
			base.SetArea(area);

			// Position each of the panel pieces
			panelGraphics[0].SetArea(new Rectangle(0, 0, panelPieceWidth, panelPieceHeight));

			panelGraphics[1].HAlign = HAlignment.Centered;
			// The anchor is the horizontal centre, and the width is the area minus both corners.
			// For example, 200 wide with 16-pixel corners gives a 168-pixel strip at x 100. An
			// area narrower than two pieces gives a negative width.
			panelGraphics[1].SetArea(new Rectangle(area.Width / 2, 0, area.Width - panelPieceWidth * 2, panelPieceHeight));

			panelGraphics[2].HAlign = HAlignment.Right;
			// Right-aligned at area.Width, so the corner's right edge meets the panel's right
			// edge.
			panelGraphics[2].SetArea(new Rectangle(area.Width, 0, panelPieceWidth, panelPieceHeight));

			panelGraphics[3].VAlign = VAlignment.Centered;
			panelGraphics[3].SetArea(new Rectangle(0, area.Height / 2, panelPieceWidth, area.Height - panelPieceHeight * 2));

			panelGraphics[4].VAlign = VAlignment.Centered;
			panelGraphics[4].HAlign = HAlignment.Centered;
			// The centre fills whatever remains after both border rows and both border columns.
			panelGraphics[4].SetArea(new Rectangle(area.Width / 2, area.Height / 2, area.Width - panelPieceWidth * 2, area.Height - panelPieceHeight * 2));

			panelGraphics[5].VAlign = VAlignment.Centered;
			panelGraphics[5].HAlign = HAlignment.Right;
			panelGraphics[5].SetArea(new Rectangle(area.Width, area.Height / 2, panelGraphics[0].SourceRect.Width, area.Height - panelPieceHeight * 2));

			panelGraphics[6].VAlign = VAlignment.Bottom;
			panelGraphics[6].SetArea(new Rectangle(0, area.Height, panelPieceWidth, panelPieceHeight));

			panelGraphics[7].VAlign = VAlignment.Bottom;
			panelGraphics[7].HAlign = HAlignment.Centered;
			panelGraphics[7].SetArea(new Rectangle(area.Width / 2, area.Height, area.Width - panelPieceWidth * 2, panelPieceHeight));

			panelGraphics[8].VAlign = VAlignment.Bottom;
			panelGraphics[8].HAlign = HAlignment.Right;
			panelGraphics[8].SetArea(new Rectangle(area.Width, area.Height, panelPieceWidth, panelPieceHeight));
		}

		#endregion
	}
}
