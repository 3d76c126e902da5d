/*
 * Decides whether an AudioSource is worth playing. It caches the scene's AudioListener and
 * searches for it again whenever the cached one is missing or destroyed; with no listener the
 * answer is false.
 */
using UnityEngine;
public class AudioPlaybackManager : MonoBehaviour {
    private static AudioListener mainListener = null;

    public static bool IsPlayable(AudioSource audioSource)
    {
        if (!audioSource)
            return false;
        if (!mainListener)
        {
            mainListener = GameObject.FindObjectOfType<AudioListener>();
        }

        if (mainListener)
        {
            if (audioSource.bypassListenerEffects)
                return true;
            // Example: a maxDistance of 50 passes while the listener is under 100 units away.
            if (audioSource.maxDistance * 2.0f > Vector3.Distance(mainListener.transform.position, audioSource.transform.position))
                return true;
        }

        return false;
    }
}
