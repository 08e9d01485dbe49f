/*
 * Mirrors a private flag onto whether the linked toggle object is active, and re-syncs it on every
 * read and write.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
 
public class BToggle : MonoBehaviour
{
    private bool _isOn = false;
    public bool isOn
    {
        get
        {
            toggle.SetActive(_isOn);
            return _isOn;
        }
        set
        {
            _isOn = value;
            toggle.SetActive(_isOn);
        }
    }
    public GameObject toggle;
}
