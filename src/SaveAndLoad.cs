using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Writes one [Serializable] object of type T to a file with the BinaryFormatter and reads it
/// back, either through an instance holding a file name under Application.persistentDataPath or
/// through the static forms, which take the path as given.
/// </summary>
public class SaveAndLoad<T>
{
	public string savePath;

	public void Save(T data)
	{
		Save(Path.Combine(Application.persistentDataPath, savePath), data);
	}

	public T Load()
	{
		return Load(Path.Combine(Application.persistentDataPath, savePath));
	}

	/// <summary>
	/// Replaces the file, creating it if needed.
	/// </summary>
	public static void Save(string path, T data)
	{
		using (FileStream stream = File.Create(path))
		{
			new BinaryFormatter().Serialize(stream, data);
		}
	}

	/// <summary>
	/// Throws when the file is missing or does not hold a T.
	/// </summary>
	public static T Load(string path)
	{
		using (FileStream stream = File.OpenRead(path))
		{
			return (T)new BinaryFormatter().Deserialize(stream);
		}
	}
}
