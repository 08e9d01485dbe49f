/*
 * Shows Application.targetFrameRate, the configured cap and not a measured rate, every frame.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class FPS : MonoBehaviour
{
    Text fps;
    void Awake()
    {
        fps = gameObject.GetComponent<Text>();
    }
 
    void Update()
    {
        fps.text = Application.targetFrameRate+" fps";
    }
}
