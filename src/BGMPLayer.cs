using UnityEngine;
using System.Collections.Generic;

// basic BGM player
[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("GarlaTo/BGM Player/BGM Player Basic")]
public class BGMPLayer : MonoBehaviour {
	// a custom [System.Serializable] class is required to display it in inspector
	[System.Serializable]
	public class AudioFile {
		public AudioClip audio;
		public string author;
		public string comments;
	}

	[SerializeField]protected AudioFile[] listFile;
	[Tooltip("Should we control volume through script, i.e free the volume from the master volume?")]
	public bool manualVolume = false;
	public bool autoPlay = true;
	public float showTimeOut = 5;
	private float countTimeOut = 0;
	protected AudioSource audiosource;
	protected AudioFile currentAudioClip;

	public Color displayColor = Color.white;
	[System.Serializable]public enum RepeatMode { REPEAT_NONE, REPEAT_ONE, REPEAT_ALL}
	public RepeatMode repeatMode;
	public bool randomClip;
	public int startClip;
	protected bool isPlaying;
	// Set once Update has started the current clip, so a clip the source only holds is not taken as played.
	bool currentClipStarted;
	public bool showCredit;

	public AudioSource Audiosource
	{
		get {
			if (!audiosource) {
				audiosource = GetComponent<AudioSource>();
			}

			return audiosource;
		}
	}

	protected List<AudioFile> listPlayedMusic = new List<AudioFile>();

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected virtual void Start () {
		// start by first clip
		if (listFile.Length > 0) {
			if(!randomClip)
			{
				// startClip must be a valid index into listFile.
				currentAudioClip = listFile[startClip];
				listPlayedMusic.Add(currentAudioClip);
			}
			else
			{
				GetNextClip();
			}
		}

		if(autoPlay)
		{
			// With an empty list this stays null and Update starts nothing.
			if(currentAudioClip == null)
		   		GetNextClip();
			isPlaying = true;
		}
	}

	/// <summary>
	/// Repeats the one.
	/// </summary>
	public void RepeatOne()
	{
		repeatMode = RepeatMode.REPEAT_ONE;
	}

	/// <summary>
	/// Repeats all.
	/// </summary>
	public void RepeatAll()
	{
		repeatMode = RepeatMode.REPEAT_ALL;
	}

	/// <summary>
	/// Play this current instance.
	/// </summary>
	public void Play()
	{
		isPlaying = true;
		Audiosource.UnPause();
	}

	/// <summary>
	/// Stop this instance.
	/// </summary>
	public void Stop()
	{
		isPlaying = false;
		GetComponent<AudioSource>().Stop();
	}

	/// <summary>
	/// Pause this instance.
	/// </summary>
	public void Pause()
	{
		isPlaying = false;
		GetComponent<AudioSource>().Pause();
	}

	/// <summary>
	/// Raises the GU event.
	/// </summary>
	public void OnGUI()
	{
		GUI.skin.label.fontSize = 0;

		Color c = displayColor;
		c.a = GUI.contentColor.a;
		GUI.contentColor = c;
		if(showCredit && currentAudioClip != null)
		{
			Color col = GUI.contentColor;
			int ft = GUI.skin.label.fontSize;

			// The alpha falls from 1 to 0 over showTimeOut seconds after a clip starts, so the
			// credit fades out.
			col.a = countTimeOut / showTimeOut;
			GUI.contentColor = col;
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			GUI.skin.label.fontSize = Camera.main.pixelHeight / 20;

			// Scaled by 5, this factor reaches 1 after a fifth of showTimeOut (1 s when
			// showTimeOut is 5), so the real title replaces the random filler early.
			float reversedAlpha = 1 - countTimeOut / showTimeOut;

			GUI.Label(new Rect(0, Camera.main.pixelHeight / 2, Camera.main.pixelWidth, Camera.main.pixelHeight / 2), "<i><size=20>Now Listening:</size>\n</i><b>" + Utils.PercentString(currentAudioClip.audio.name, reversedAlpha * 5.0f) + "<color=white>" + Utils.PercentString(Utils.GenerateRandomString(currentAudioClip.audio.name.Length),1.0f - reversedAlpha * 5.0f) + "</color>" + "\n<i><size=20>" + Utils.PercentString(currentAudioClip.author, reversedAlpha * 5.0f) + "<color=white>" + Utils.PercentString(Utils.GenerateRandomString(currentAudioClip.author.Length),1.0f - reversedAlpha * 5.0f) + "</color>" + "</size></i></b>" );

			GUI.skin.label.fontSize = ft;
		}
	}

	public void UpdateListMusic(AudioFile[] newList)
	{
		listFile = newList;
		// The old history would not match the new entries, so it is cleared.
		listPlayedMusic.Clear ();
	}

    /// <summary>
    /// Gets the next clip.
    /// </summary>
    void GetNextClip()
	{
		if(listFile.Length == 0)
		{
			currentAudioClip = null;
			return;
		}

		// Once every entry has been played, the history resets, so listCopy is never empty here.
		if(listPlayedMusic.Count >= listFile.Length)
		{
			listPlayedMusic.Clear();
		}

		List<AudioFile> listCopy = new List<AudioFile>(listFile);
		foreach (AudioFile played in listPlayedMusic)
		{
			listCopy.Remove(played);
		}

		if(randomClip)
		{
			int id = UnityEngine.Random.Range(0, listCopy.Count);
			currentAudioClip = listCopy[id];
		}
		else
		{
			// In order mode this takes the first unplayed entry. With startClip 2 of 4, the order
			// is 2, 0, 1, 3.
			currentAudioClip = listCopy[0];
		}
		listPlayedMusic.Add(currentAudioClip);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		if (!manualVolume) {
			Audiosource.volume = GameSettings.Instance.audioSettings.musicVolume;
		}

		// At zero volume no new clip is started, so the list does not advance while muted.
		if(!Audiosource.isPlaying && Audiosource.volume != 0 && isPlaying && listFile.Length > 0)
		{
			switch (repeatMode) {
			case RepeatMode.REPEAT_NONE:
				if (currentAudioClip == null || (currentClipStarted && Audiosource.clip == currentAudioClip.audio)) GetNextClip();
				//do nothing, but play the next one
				break;
			// currentAudioClip is left unchanged, so the same clip restarts.
			case RepeatMode.REPEAT_ONE:
				//do this one again
				break;
			case RepeatMode.REPEAT_ALL:
				//loop through all the clip in the list
				if (currentAudioClip == null || (currentClipStarted && Audiosource.clip == currentAudioClip.audio)) GetNextClip();
				break;
			default:
				break;
			}

			Audiosource.Stop();
			if (currentAudioClip != null) {
				Audiosource.clip = currentAudioClip.audio;
				Audiosource.Play();
				currentClipStarted = true;

				// Restarts the credit fade each time a clip starts.
				countTimeOut = showTimeOut;
			}
		}

		//if not playing mode
		if(GetComponent<AudioSource>().isPlaying)
		{
			if(GetComponent<AudioSource>().volume <=0 || !isPlaying)
			{
				GetComponent<AudioSource>().Stop();
			}
		}
		

		countTimeOut -= Time.deltaTime;

		if(countTimeOut <=0 )
		{
			countTimeOut = 0;
		}
	}
}
