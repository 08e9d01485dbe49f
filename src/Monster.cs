using UnityEngine;

/// <summary>
/// The sleeping monster of a level. Alarmy wakes it when it lands beside it, which wins the level.
/// </summary>
public class Monster : MonoBehaviour
{
    Animator ani;
    public bool isAwake;

    void Awake()
    {
        ani = GetComponent<Animator>();
    }

    public void Wakeup()
    {
        if (isAwake)
        {
            return;
        }
        isAwake = true;
        ani.SetInteger("state", 1);
        SoundManager.PlaySfx("monster_wakeup");
        Universe.instance.Win();
    }
}
