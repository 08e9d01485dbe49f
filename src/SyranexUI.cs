/*
 * Holds a single global UI-enabled flag that starts enabled, and notifies UIToggleEvent
 * subscribers only when Toggle actually changes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyranexUI : MonoBehaviour
{
    public static SyranexUI Instance;

    private bool _uienabled = true;

    public delegate void SyranexUIToggleHandler(bool enabled);

    public event SyranexUIToggleHandler UIToggleEvent;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    /// <summary>
    /// Repeated calls with the current value raise nothing, so Toggle(true) does nothing until the
    /// UI has been disabled.
    /// </summary>
    public void Toggle(bool enabled)
    {
        if (_uienabled != enabled)
        {
            _uienabled = enabled;
            if (UIToggleEvent != null) UIToggleEvent(enabled);
        }
    }

    public bool IsEnabled()
    {
        return _uienabled;
    }
}
