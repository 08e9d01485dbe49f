using UnityEngine;

// Script is applied to particles that keep playing when time scale is 0 (paused)
public class UnscaledTimeParticle : MonoBehaviour{
    void Update()
    {
        // Below 0.01 the scaled clock barely advances, so the particle system is stepped manually
        // with real frame time instead.
        if (Time.timeScale < 0.01f) //while the game is paused
        {
            gameObject.GetComponent<ParticleSystem>().Simulate(Time.unscaledDeltaTime, true, false); //update the particle system using unscaled time
        }
    }
}
