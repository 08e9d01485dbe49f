using UnityEngine;

/// <summary>
/// The level controller on the game camera: the consent menu at the start, the tap gate, the level
/// timer, the coffee bonus and the level's outcome.
/// </summary>
public class Universe : MonoBehaviour
{
    public static Universe instance;

    public bool canTap = true;
    public bool timerStop;
    public bool isCollectedCoffee;
    public bool isLose;
    public bool isWin;
    public float levelTime;
    public GDPRMenu gdprMenu;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    void Start()
    {
        // The consent menu is asked at each start; it shows until consent is stored.
        gdprMenu.Show();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (!timerStop)
        {
            levelTime += Time.deltaTime;
        }
        // A loss ends the level: no more taps and the clock stops.
        if (isLose && !timerStop)
        {
            canTap = false;
            timerStop = true;
            Debug.Log("Level lost after " + levelTime.ToString("0.0") + " s");
        }
    }

    public void Win()
    {
        if (isLose || isWin)
        {
            return;
        }
        isWin = true;
        canTap = false;
        timerStop = true;
        Debug.Log("Level won in " + levelTime.ToString("0.0") + " s" + (isCollectedCoffee ? " with the coffee" : ""));
    }
}
