using System;

namespace SolveTo.Geometry2D
{
	/// <summary>
	/// Defines from which side the clipping was performed
	/// </summary>
	[Flags]
	internal enum ClippingSide {
		Left = 1,
		Right = 2,
		Bottom = 4,
		Top = 8,
		All = 15
	};

    /// <summary>
    /// Defines on which side(s) the image/vertices got clipped
    /// </summary>
    internal enum Clipped
    {
        None  = 0,
        Start = 1,
        End   = 2,
        Both  = 3
    };


}
