/*
 * Cycles a hazard through waiting, warning and firing phases on timers: smoke shows during the
 * warning, and the fire and the damage volume's collider are on only while firing. Update first
 * burns off StartDelay, then counts the current phase's timer down, and SwitchState sets the next
 * phase and its duration.
 */
using UnityEngine;

public class BreatheFire : MonoBehaviour
{
    public float StartDelay = 0;
    public float WaitTime = 20f;
    public float WarnTime = 3f;
    public float FireTime = 5f;
    public GameObject Fire;
    public GameObject Smoke;
    public DamageVolume TheDamageVolume;

    private enum FireState
    {
        Waiting,
        Warning,
        Firing
    }

    private FireState _state;
    /// <summary>
    /// Time left in the current phase; with the defaults a full cycle is 20 + 3 + 5 = 28 seconds.
    /// </summary>
    private float _currentTime;

    /// <summary>
    /// Starts in Waiting, so the first fire comes after StartDelay + WaitTime + WarnTime.
    /// </summary>
    private void Awake()
    {
        SwitchState(FireState.Waiting);
    }

    private void Update()
    {
        if (StartDelay > 0)
        {
            StartDelay -= Time.deltaTime;
            return;
        }

        _currentTime -= Time.deltaTime;

        // The timer is reset to the full duration instead of carrying over the overshoot, so each
        // phase can run up to one frame long.
        if (_currentTime < 0f)
        {
            switch (_state)
            {
                case FireState.Waiting:
                    SwitchState(FireState.Warning);
                    break;
                case FireState.Warning:
                    SwitchState(FireState.Firing);
                    break;
                case FireState.Firing:
                    SwitchState(FireState.Waiting);
                    break;
            }
        }
    }

    private void SwitchState(FireState newState)
    {
        switch (newState)
        {
            case FireState.Waiting:
                ToggleObject(Fire, false);
                ToggleObject(Smoke, false);
                TheDamageVolume.collider.enabled = false;
                _currentTime = WaitTime;
                break;
            case FireState.Warning:
                ToggleObject(Fire, false);
                ToggleObject(Smoke, true);
                TheDamageVolume.collider.enabled = false;
                _currentTime = WarnTime;
                break;
            case FireState.Firing:
                ToggleObject(Fire, true);
                ToggleObject(Smoke, false);
                TheDamageVolume.collider.enabled = true;
                _currentTime = FireTime;
                break;
        }

        _state = newState;
    }

    /// <summary>
    /// Plays or stops a particle system, else shows or hides a renderer, else recurses into each
    /// child; null objects are ignored.
    /// </summary>
    private void ToggleObject(GameObject obj, bool enable)
    {
        if (obj != null)
        {
            if (obj.GetComponent<ParticleSystem>())
            {
                if (enable)
                {
                    obj.particleSystem.Play();
                }
                else
                {
                    obj.particleSystem.Stop();
                }
            }
            else if (obj.GetComponent<Renderer>())
            {
                obj.renderer.enabled = enable;
            }
            else
            {
                foreach (Transform child in obj.transform)
                    ToggleObject(child.gameObject, enable);
            }
        }
    }
}
