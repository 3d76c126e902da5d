namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The designers' tools, run on objects made here, as in the editor.</summary>
		[Scene("tools")]
		static void Tools()
		{
			BuildTerrainTools();
			BuildPlacementTools();
		}

		static partial void BuildTerrainTools();
		static partial void BuildPlacementTools();
	}
}
