using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide.Gameplay
{
	/// <summary>
	/// StateCount is a count for sizing arrays, not a real state. NotStarted and Setup are other
	/// names for PreGame, the hold before the start.
	/// </summary>
	internal enum ChallengeState { PreGame, InProgress, Failed, Completed, StateCount, NotStarted = PreGame, Setup = PreGame };

	/// <summary>
	/// Each mode has its own bit so played modes can be OR-ed into one value.
	/// </summary>
	[Flags]
	internal enum ChallengeTypesPlayedFlags
	{
		None            = 0,
		NONE            = None,
		RingRush        = 1 << 0,
		Delivery        = 1 << 1,
		Collector       = 1 << 2,
		CoopRingRush    = 1 << 3,
		CoopDelivery    = 1 << 4,
		CoopCollector   = 1 << 5,
		VsRingRush      = 1 << 6,
		VsDelivery      = 1 << 7,
		VsCollector     = 1 << 8
	};
}
