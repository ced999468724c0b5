/// <summary>
/// Axis choices (both, horizontal, vertical) and joystick kinds (fixed, floating, dynamic).
/// </summary>
public enum AxisOptions
{
	Both = 0,
	Horizontal = 1,
	Vertical = 2,
}

public enum JoystickType
{
	Fixed = 0,
	Floating = 1,
	Dynamic = 2,
}
