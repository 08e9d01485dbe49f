using UnityEngine;
using UnityEngine.UI;

public class SyranexTimeSpin : MonoBehaviour
{
    private RectTransform _rectTransform;

    // Use this for initialization
    private void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (GetComponent<Image>() != null)
        {
            // Turns 100 degrees per second clockwise, and only while an Image is attached.
            _rectTransform.Rotate(Vector3.forward, Time.deltaTime * -100);
        }
    }
}
