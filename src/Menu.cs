using UnityEngine;

/// <summary>
/// An animated menu panel: Show activates it and plays its enter state, Hide deactivates it (the
/// exit animation's event calls Hide through the subclass).
/// </summary>
public class Menu : MonoBehaviour
{
    protected Animator ani;

    protected virtual void Awake()
    {
        ani = GetComponent<Animator>();
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
        ani.SetInteger("state", 0);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
