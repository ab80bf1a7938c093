/// <summary>
/// Kind of a grid cell or bubble. Stored in the low 8 bits of a grid cell; 0 is an empty cell.
/// The five normal colours are values 2 to 6 (Orange is another name of Yellow).
/// </summary>
public enum BubbleType
{
	Null = 0,
	Random = 1,
	Red = 2,
	Green = 3,
	Blue = 4,
	Yellow = 5,
	Orange = 5,
	Purple = 6,
	Box = 7,
	Bomb = 8,
	BombC = 9,
	BBot = 10,
	BHole = 11,
	Locked = 12,
	Ghost = 13,
	BstFire = 14,
	BstRainbow = 15,
	BstBomb = 16,
	BstNeutral = 17,
}

/// <summary>
/// Overlay of a grid cell, bits 8-11.
/// </summary>
public enum BubbleOverlay
{
	Null = 0,
	Locked = 1,
	Shift = 2,
	Fog = 3,
	Ice = 4,
}

/// <summary>
/// Attribute of a grid cell, bits 12-15. Fixed and Pivot cells hold the rest of the grid up.
/// </summary>
public enum BubbleAttr
{
	Null = 0,
	Pivot = 1,
	Fixed = 2,
}

/// <summary>
/// Moments a bubble plays a sound for; BubbleSFXOverride can replace the clip per event.
/// </summary>
public enum BubbleSFXEvent
{
	Shoot = 0,
	Bounce = 1,
	Attach = 2,
	Pop = 3,
	Drop = 4,
}
