using UnityEngine;

public class AlarmyFX : MonoBehaviour
{
    /// <summary>
    /// Resets the animator back to its first state.
    /// </summary>
    public void SetState()
    {
        gameObject.GetComponent<Animator>().SetInteger("state", 0);
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
