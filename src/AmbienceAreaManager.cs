using System;

/// <summary>
/// Holds the type of the ambient light override each AmbienceArea carries.
/// </summary>
public class AmbienceAreaManager
{
	/// <summary>
	/// An area's ambient light override, as set in the Inspector.
	/// </summary>
	[Serializable]
	public class AmbientColor
	{
	}
}
