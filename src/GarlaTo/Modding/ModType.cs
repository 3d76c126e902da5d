namespace GarlaTo.Modding
{
	/// <summary>
	/// What a mod directive provides, matching its sections: levels, scripts from assemblies,
	/// character replacements and clothing.
	/// </summary>
	public enum ModType
	{
		Level,
		Assembly,
		Character,
		Clothing
	}
}
