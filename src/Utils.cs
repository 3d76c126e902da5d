using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using CustomAttributes;
using GarlaTo.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: strings and rich text, XML and binary round trips, line of sight and aiming,
/// transforms and bounds, IMGUI labels, terrain splat maps and the settings GUI builder.
/// </summary>
public static class Utils
{
	public enum BoundPosition
	{
		CENTER,
		UPPER_CENTER,
		LOWER_CENTER
	}

	/// <summary>
	/// Called by GenerateGUI after an edit has been written into the settings object.
	/// </summary>
	public delegate void GUIValueChanged(object settings, object value, Text fieldLabel, UnityEngine.Object control);

	static Utils()
	{
		// Unity's Mono serializes XML by reflection. The serializers .NET generates instead fail on a
		// public field that a derived class hides with a private one of the same name (as
		// TTacticsParam does with respawnTime), so XmlSerializer is put in its reflection-only mode
		// (the internal XmlSerializer.Mode, value 1), which reads and writes the base class field.
		PropertyInfo mode = typeof(XmlSerializer).GetProperty("Mode", BindingFlags.NonPublic | BindingFlags.Static);
		mode.SetValue(null, Enum.ToObject(mode.PropertyType, 1));
	}

	#region Strings

	public static string StringConCat(params object[] values)
	{
		return string.Concat(values);
	}

	/// <summary>
	/// Wraps the text in a rich text color tag, e.g. Color.red gives "&lt;color=#FF0000FF&gt;text&lt;/color&gt;".
	/// </summary>
	public static string RichTextColorWrapper(this string text, Color color)
	{
		Color32 c = color;
		return RichTextColorWrapper(text, string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a));
	}

	public static string RichTextColorWrapper(this string text, string color)
	{
		return "<color=" + color + ">" + text + "</color>";
	}

	/// <summary>
	/// The first part of the text, e.g. 0.5 of "Splash" gives "Spl"; the fraction is clamped to 0..1.
	/// </summary>
	public static string PercentString(string text, float percent)
	{
		return text.Substring(0, Mathf.RoundToInt(text.Length * Mathf.Clamp01(percent)));
	}

	public static string GenerateRandomString(int length)
	{
		const string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		char[] result = new char[length];
		for (int i = 0; i < length; i++)
		{
			result[i] = characters[UnityEngine.Random.Range(0, characters.Length)];
		}
		return new string(result);
	}

	/// <summary>
	/// 1 gives "1st", 2 "2nd", 3 "3rd", 11 to 13 "11th" to "13th", 22 "22nd".
	/// </summary>
	public static string AddOrdinal(int number)
	{
		int lastTwo = number % 100;
		if (lastTwo >= 11 && lastTwo <= 13)
		{
			return number + "th";
		}
		switch (number % 10)
		{
			case 1:
				return number + "st";
			case 2:
				return number + "nd";
			case 3:
				return number + "rd";
			default:
				return number + "th";
		}
	}

	/// <summary>
	/// The fractional part, e.g. a normalized animation time of 2.25 gives 0.25.
	/// </summary>
	public static float GetFractor(float value)
	{
		return value - Mathf.Floor(value);
	}

	#endregion

	#region Serialization

	public static string ObjectToXMLString(this object obj)
	{
		using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
		{
			new XmlSerializer(obj.GetType()).Serialize(writer, obj);
			return writer.ToString();
		}
	}

	public static object XMLStringToObject(string xml, Type type)
	{
		using (StringReader reader = new StringReader(xml))
		{
			return new XmlSerializer(type).Deserialize(reader);
		}
	}

	/// <summary>
	/// The object and everything it refers to must be [Serializable].
	/// </summary>
	public static byte[] ObjectToByteArray(object obj)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new BinaryFormatter().Serialize(stream, obj);
			return stream.ToArray();
		}
	}

	public static object ByteArrayToObject(this byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data))
		{
			return new BinaryFormatter().Deserialize(stream);
		}
	}

	/// <summary>
	/// Reads data from another peer: only the types named (or types that derive from or implement them)
	/// may occur in it, any other throws a SerializationException.
	/// </summary>
	public static object ByteArrayToObject(this byte[] data, params Type[] types)
	{
		using (MemoryStream stream = new MemoryStream(data))
		{
			return new BinaryFormatter { Binder = new TypesBinder(types) }.Deserialize(stream);
		}
	}

	/// <summary>
	/// Admits only the types named, or types that derive from or implement them; any other throws.
	/// </summary>
	public class TypesBinder : SerializationBinder
	{
		readonly Type[] types;

		public TypesBinder(params Type[] types)
		{
			this.types = types;
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type == null || !Array.Exists(types, t => t.IsAssignableFrom(type)))
			{
				throw new SerializationException("Unexpected type in the data: " + typeName);
			}
			return type;
		}
	}

	/// <summary>
	/// The value as a T, or null when it is not one.
	/// </summary>
	public static T ConvertValue<T>(this object value) where T : class
	{
		return value as T;
	}

	#endregion

	#region Physics and aiming

	public static Vector3 GetBoundPoint(this Collider collider, BoundPosition position)
	{
		Bounds bounds = collider.bounds;
		switch (position)
		{
			case BoundPosition.UPPER_CENTER:
				return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
			case BoundPosition.LOWER_CENTER:
				return new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
			default:
				return bounds.center;
		}
	}

	public static bool IsLayerMask(LayerMask mask, int layer)
	{
		return (mask.value & (1 << layer)) != 0;
	}

	public static bool CanSee(Vector3 from, Vector3 to, params GameObject[] exclude)
	{
		return CanSeeRaycast(from, to, Physics.DefaultRaycastLayers, exclude);
	}

	public static bool CanSee(Vector3 from, Vector3 to, LayerMask mask, params GameObject[] exclude)
	{
		return CanSeeRaycast(from, to, mask, exclude);
	}

	/// <summary>
	/// True when no solid collider on the mask lies between the two points, not counting colliders
	/// on the excluded objects or their children; triggers do not block the view.
	/// </summary>
	public static bool CanSeeRaycast(Vector3 from, Vector3 to, LayerMask mask, params GameObject[] exclude)
	{
		foreach (RaycastHit hit in Physics.RaycastAll(from, to - from, Vector3.Distance(from, to), mask.value, QueryTriggerInteraction.Ignore))
		{
			bool excluded = false;
			foreach (GameObject obj in exclude)
			{
				excluded |= obj && hit.collider.transform.IsChildOf(obj.transform);
			}
			if (!excluded)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The point to aim at so that the balloon, launched at its initialVelocity and pulled by
	/// gravity, comes down on the target (the same ballistic solution the characters use).
	/// </summary>
	public static Vector3 AITargetPosition(Vector3 from, Vector3 target, WaterBalloon balloon)
	{
		return BasicTrianga.AITargetPosition(from, target, balloon);
	}

	#endregion

	#region Components and transforms

	public static T[] GetComponentsInChildren<T>(GameObject obj) where T : Component
	{
		return obj.GetComponentsInChildren<T>(true);
	}

	/// <summary>
	/// Adds a T to the object and copies the source's public fields and settable properties into it.
	/// </summary>
	public static T AddComponent<T>(GameObject obj, T source) where T : Component
	{
		T added = obj.AddComponent<T>();
		for (Type type = typeof(T); type != typeof(Component); type = type.BaseType)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
			foreach (FieldInfo field in type.GetFields(flags))
			{
				field.SetValue(added, field.GetValue(source));
			}
			foreach (PropertyInfo property in type.GetProperties(flags))
			{
				if (property.GetGetMethod() != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0
					&& !property.IsDefined(typeof(ObsoleteAttribute), true))
				{
					property.SetValue(added, property.GetValue(source, null), null);
				}
			}
		}
		return added;
	}

	/// <summary>
	/// Destroys every child of the transform, at the end of the frame when playing and at once in
	/// the editor.
	/// </summary>
	public static void DeleteAllChild(Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(parent.GetChild(i).gameObject);
			}
		}
	}

	/// <summary>
	/// The direct children, as a copy that stays valid while they are moved elsewhere.
	/// </summary>
	public static Transform[] GetAllChildTransform(Transform parent)
	{
		Transform[] children = new Transform[parent.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = parent.GetChild(i);
		}
		return children;
	}

	/// <summary>
	/// The bounds of every renderer under the object, starting from an empty box at its position.
	/// </summary>
	public static Bounds GetEncapsulateBound(GameObject obj)
	{
		Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);
		foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>(true))
		{
			bounds.Encapsulate(renderer.bounds);
		}
		return bounds;
	}

	public static Vector2 GetSizeRectTransform(RectTransform rectTransform)
	{
		return rectTransform.rect.size;
	}

	#endregion

	#region IMGUI labels

	/// <summary>
	/// A GUI rect of the given size centred on the world point, with y flipped from screen space and
	/// kept on screen. Points outside the field of view are pinned to the side they lie on.
	/// </summary>
	public static Rect GetDrawLabelRect(Camera camera, Vector3 labelWorldPosition, int width, int height)
	{
		Vector3 pos = camera.WorldToScreenPoint(labelWorldPosition);
		Rect rect = new Rect(0, 0, width, height);
		rect.position = new Vector2(Mathf.Clamp(pos.x - (rect.width / 2), 0, camera.pixelWidth - rect.width),
									Mathf.Clamp(camera.pixelHeight - pos.y - (rect.height / 2), 0, camera.pixelHeight - rect.height));
		Vector3 direction = labelWorldPosition - camera.transform.position;
		if (Vector3.Angle(camera.transform.forward, direction) > camera.fieldOfView)
		{
			rect.x = Vector3.Angle(camera.transform.right, direction) < 90 ? camera.pixelWidth - rect.width : 0;
		}
		return rect;
	}

	/// <summary>
	/// A rect of the given size with the same centre.
	/// </summary>
	public static Rect CenterRectScale(Rect rect, int width, int height)
	{
		return new Rect(rect.center.x - width / 2f, rect.center.y - height / 2f, width, height);
	}

	public static Rect DrawLabelInfo(Camera camera, Vector3 labelWorldPosition, GUIContent content, int width, int height)
	{
		return DrawLabelInfo(camera, labelWorldPosition, content, GUI.skin.label, width, height);
	}

	public static Rect DrawLabelInfo(Camera camera, Vector3 labelWorldPosition, GUIContent content, GUIStyle style, int width, int height)
	{
		Rect rect = GetDrawLabelRect(camera, labelWorldPosition, width, height);
		GUI.Label(rect, content, style);
		return rect;
	}

	public static Rect DrawLabelInfo(Camera camera, Vector3 labelWorldPosition, Vector3 pointerWorldPosition, GUIContent content, int width, int height, Color lineColor)
	{
		return DrawLabelInfo(camera, labelWorldPosition, pointerWorldPosition, content, GUI.skin.label, width, height, lineColor);
	}

	/// <summary>
	/// Draws the label with a line from its centre to the pointed world position.
	/// </summary>
	public static Rect DrawLabelInfo(Camera camera, Vector3 labelWorldPosition, Vector3 pointerWorldPosition, GUIContent content, GUIStyle style, int width, int height, Color lineColor)
	{
		Rect rect = GetDrawLabelRect(camera, labelWorldPosition, width, height);
		Vector3 pointer = camera.WorldToScreenPoint(pointerWorldPosition);
		Drawing.DrawLine(rect.center, new Vector2(pointer.x, camera.pixelHeight - pointer.y), lineColor);
		GUI.Label(rect, content, style);
		return rect;
	}

	#endregion

	#region Terrain

	/// <summary>
	/// The alphamap texel under a world position, clamped onto the terrain.
	/// </summary>
	public static Vector2 WorldPosToTerrain(Terrain terrain, Vector3 worldPosition)
	{
		TerrainData data = terrain.terrainData;
		Vector3 local = worldPosition - terrain.transform.position;
		return new Vector2(Mathf.Clamp((int)(local.x / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1),
						   Mathf.Clamp((int)(local.z / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1));
	}

	/// <summary>
	/// The index of the splat layer with the largest weight at the alphamap texel, or -1 when every
	/// layer is empty there.
	/// </summary>
	public static int GetHighestSplashMap(TerrainData data, Vector2 coords)
	{
		float[,,] map = data.GetAlphamaps((int)coords.x, (int)coords.y, 1, 1);
		int highest = -1;
		float weight = 0;
		for (int i = 0; i < map.GetLength(2); i++)
		{
			if (map[0, 0, i] > weight)
			{
				weight = map[0, 0, i];
				highest = i;
			}
		}
		return highest;
	}

	/// <summary>
	/// Paints the splat layer at full weight over a world-sized rectangle (size.x along x, size.y
	/// along z) starting at the position; the other layers are cleared there.
	/// </summary>
	public static void DrawOnTerrain(Terrain terrain, Vector3 position, int splatIndex, Vector2 size)
	{
		TerrainData data = terrain.terrainData;
		Vector2 start = WorldPosToTerrain(terrain, position);
		int x = (int)start.x;
		int y = (int)start.y;
		int width = Mathf.Clamp(Mathf.RoundToInt(size.x / data.size.x * data.alphamapWidth), 1, data.alphamapWidth - x);
		int height = Mathf.Clamp(Mathf.RoundToInt(size.y / data.size.z * data.alphamapHeight), 1, data.alphamapHeight - y);
		float[,,] map = data.GetAlphamaps(x, y, width, height);
		for (int row = 0; row < height; row++)
		{
			for (int column = 0; column < width; column++)
			{
				for (int layer = 0; layer < map.GetLength(2); layer++)
				{
					map[row, column, layer] = layer == splatIndex ? 1 : 0;
				}
			}
		}
		data.SetAlphamaps(x, y, map);
	}

	#endregion

	#region Settings GUI

	/// <summary>
	/// Builds a label (under labels) and an editing control (under values) for each field of the
	/// settings object that has a FieldMetaData, base class fields first. Fields marked Off, DebugOnly
	/// ones outside debug mode and those a HideFieldsName names (by field name or label) are left out.
	/// Bools get a Toggle, enums a Dropdown, numbers with a Range a Slider, the rest an InputField, named
	/// after its label; each edit is written into the field before onValueChanged is called.
	/// </summary>
	public static void GenerateGUI(object settings, Transform labels, Transform values, GUIValueChanged onValueChanged)
	{
		UIPrefabs prefabs = GameSettings.Instance.defaultUIPrefabs;
		object[] hiders = settings.GetType().GetCustomAttributes(typeof(HideFieldsName), true);
		List<Type> types = new List<Type>();
		for (Type type = settings.GetType(); type != null; type = type.BaseType)
		{
			types.Insert(0, type);
		}
		foreach (Type type in types)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				FieldMetaData meta = (FieldMetaData)Attribute.GetCustomAttribute(field, typeof(FieldMetaData));
				if (meta == null || meta.Visible == Visibility.Off || (meta.Visible == Visibility.DebugOnly && !GameConsole.DebugMode))
				{
					continue;
				}
				bool hidden = false;
				foreach (HideFieldsName hider in hiders)
				{
					hidden |= hider.IsHidden(field.Name) || hider.IsHidden(meta.DefaultPublicName);
				}
				if (!hidden)
				{
					Text label = UnityEngine.Object.Instantiate(prefabs.textPrefab, labels);
					label.text = meta.DefaultPublicName;
					GenerateControl(settings, field, label, values, prefabs, onValueChanged);
				}
			}
		}
	}

	private static void GenerateControl(object settings, FieldInfo field, Text label, Transform parent, UIPrefabs prefabs, GUIValueChanged onValueChanged)
	{
		Type fieldType = field.FieldType;
		object current = field.GetValue(settings);
		RangeAttribute range = (RangeAttribute)Attribute.GetCustomAttribute(field, typeof(RangeAttribute));
		UnityEngine.Object control = null;
		Action<object> write = value =>
		{
			field.SetValue(settings, value);
			onValueChanged(settings, value, label, control);
		};

		if (fieldType == typeof(bool))
		{
			Toggle toggle = UnityEngine.Object.Instantiate(prefabs.togglePrefab, parent);
			toggle.isOn = (bool)current;
			toggle.onValueChanged.AddListener(value => write(value));
			control = toggle;
		}
		else if (fieldType.IsEnum)
		{
			Dropdown dropdown = UnityEngine.Object.Instantiate(prefabs.dropdownPrefab, parent);
			Array enumValues = Enum.GetValues(fieldType);
			dropdown.options.Clear();
			foreach (object value in enumValues)
			{
				dropdown.options.Add(new Dropdown.OptionData(value.ToString()));
			}
			dropdown.value = Array.IndexOf(enumValues, current);
			dropdown.onValueChanged.AddListener(index => write(enumValues.GetValue(index)));
			control = dropdown;
		}
		else if (range != null)
		{
			Slider slider = UnityEngine.Object.Instantiate(prefabs.sliderPrefab, parent);
			slider.minValue = range.min;
			slider.maxValue = range.max;
			slider.wholeNumbers = fieldType == typeof(int);
			slider.value = Convert.ToSingle(current);
			slider.onValueChanged.AddListener(value => write(Convert.ChangeType(value, fieldType)));
			control = slider;
		}
		else
		{
			InputField input = UnityEngine.Object.Instantiate(prefabs.inputFieldPrefab, parent);
			input.text = Convert.ToString(current, CultureInfo.InvariantCulture);
			input.onEndEdit.AddListener(text =>
			{
				object value;
				try
				{
					value = Convert.ChangeType(text, fieldType, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					// Text that is not a value of the field's type is replaced by the current value.
					input.text = Convert.ToString(field.GetValue(settings), CultureInfo.InvariantCulture);
					return;
				}
				write(value);
			});
			control = input;
		}
		control.name = label.text;
	}

	#endregion
}
