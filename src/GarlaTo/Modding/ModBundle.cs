/*
 * Holds a mod's name, file path and loaded flag, and links the bundle both ways with its
 * ModdingDirective, so setting the directive also points that directive back at this bundle.
 */
namespace GarlaTo.Modding
{
	using UnityEngine;

	public sealed class ModBundle
	{
		public ModBundle(string name, string path)
		{
			modName = name;
			filePath = path;
		}

		public ModBundle() : this(string.Empty, string.Empty) { }

		public string modName;
		public string filePath;
		public bool loaded;
		private ModdingDirective _directive;

		/// <summary>
		/// True for any non-null bundle, whatever its fields hold.
		/// </summary>
		public static implicit operator bool(ModBundle mod)
		{
			return (mod != null);
		}

		public ModdingDirective directive
		{
			get
			{
				return _directive;
			}
			set
			{
				_directive = value;
				// The directive is changed only when its modBundle is not already this bundle.
				if (_directive && _directive.modBundle != this)
				{
					_directive.modBundle = this;
				}
			}
		}
	}
}
