/*
 * Copies the public start speed and playback speed onto the attached particle system every frame,
 * in edit mode too, so these fields act as controls for it.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class ParticleParametersExposer : MonoBehaviour {

    [SerializeField]
    private ParticleSystem _particlesSystem;

    public float startSpeed;
    public float playbackSpeed;

    private void Awake() {
        _particlesSystem = GetComponent<ParticleSystem>();
    }

    private void Update() {
        if (_particlesSystem) {
            _particlesSystem.startSpeed = startSpeed;
            _particlesSystem.playbackSpeed = playbackSpeed;
        }
    }
}
