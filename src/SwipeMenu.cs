/*
 * Pages a horizontal strip of panels (menus) one stage at a time, driven by arrow buttons,
 * indicator toggles or EasyTouch swipes. curToggle holds the page index. Every move path updates
 * it and then calls DoTween or DoFastTween, which tween menus to the offset -WW * curToggle and
 * refresh the indicators and arrows through CheckToggles. While a finger drags, On_Swipe moves
 * menus directly and blocks button clicks. On_SwipeEnd then snaps to the next, previous or same
 * page. Coroutines set canSwipe and canClickButton back to true half a second later.
 */
using System.Collections;
using System.Collections.Generic;
 
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
 
 
public class SwipeMenu : MonoBehaviour
{
    public bool canSwipe = false;
    private bool canSwipeManual = true;
 
    public float time;
    public int WW;
    private float coefScreen = 1;
    private float coef = 1;
 
    [HideInInspector]
    public int curToggle;
    public List<GameObject> toggles = new List<GameObject>();
 
    public int countOfStages;
 
    private void Start()
    {
        CheckToggles();
    }
 
    /// <summary>
    /// Turns on only the indicator for curToggle, hides the left arrow on the first page and hides
    /// the right arrow on the last. With countOfStages of 1 or less nothing changes. toggles needs
    /// at least countOfStages entries.
    /// </summary>
    void CheckToggles()
    {
        if(countOfStages > 1)
        {
            for (int i = 0; i < countOfStages; i++)
            {
                if (curToggle == i)
                    toggles[i].GetComponent<BToggle>().isOn = true;
                else
                    toggles[i].GetComponent<BToggle>().isOn = false;
            }
 
            if (curToggle == 0)
            {
                if (leftButton != null)
                    leftButton.SetActive(false);
            }
            else
            {
                if (leftButton != null)
                    leftButton.SetActive(true);
            }
 
            if (curToggle == countOfStages - 1)
            {
                if (rightButton != null)
                    rightButton.SetActive(false);
            }
            else
            {
                if (rightButton != null)
                    rightButton.SetActive(true);
            }
        }
    }
 
    public GameObject menus;
 
    public GameObject rightButton;
    public GameObject leftButton;
 
    public void DoTween()
    {
        // The page offset is converted from this object's local space to a world x. For example,
        // page 2 with WW 1080 targets local x -2160. The duration comes from time, which On_Swipe
        // sets from the drag length.
        iTween.MoveTo(menus, iTween.Hash("x", transform.TransformPoint(-WW * curToggle, 0, 0).x,
                                                    "time", coef * 1f * time));
        CheckToggles();
 
        // canClickButton becomes true again after 0.5 s. On_Swipe is the only place it is set
        // false.
        StartCoroutine(CanClickButton());
    }
 
    public void DoFastTween()
    {
 
        iTween.MoveTo(menus, iTween.Hash("x", transform.TransformPoint(-WW * curToggle, 0, 0).x,
                                                                "time", 0.1f));        
        CheckToggles();
        StartCoroutine(CanClickButton());
    }
 
    public bool canClickButton = true;
    public void BT_Left()
    {
        if(canClickButton)
        {
            MoveLeft();
            ClickSound();
        }
    }
 
    public void BT_Toggle(int toggle)
    {
        if(canClickButton)
        {
            ClickSound();
            StartCoroutine(Canswipe());
            if (curToggle != toggle)
                curToggle = toggle;
 
            DoTween();
        }
    }
 
    public void MoveToPlate(int plate)
    {
        // Jumps straight to a page with a fixed 0.1 s tween, with no click sound and no click
        // guard.
        curToggle = plate;
        DoFastTween();
    }
 
    private void MoveLeft()
    {
        StartCoroutine(Canswipe());
 
        // On the first page the index stays the same, but DoTween still runs, so a drag past the
        // edge snaps back.
        if (curToggle > 0)
        {
            curToggle -= 1;
            DoTween();
        }
        else
        {
            DoTween();
        }
    }
 
    public void ClickSound()
    {
        SoundManager.Click();
    }
 
    public void BT_Right()
    {
        if(canClickButton)
        {
            MoveRight();
            ClickSound();
        }
    }
    private void MoveRight()
    {
        StartCoroutine(Canswipe());
 
        // On the last page the index stays the same, but the strip is still tweened back into
        // place.
        if (curToggle < countOfStages-1)
        {
            curToggle += 1;
            DoTween();
        }
        else
        {
            DoTween();
        }
    }
 
    IEnumerator CanClickButton()
    {
        yield return new WaitForSeconds(0.5f);
        canClickButton = true;
    }
 
    void OnDisable()
    {
        UnsubscribeEvent();
    }
 
    void OnEnable()
    {
        canSwipe = true;
        // Ratio of screen pixels to page width, used to turn finger movement into strip movement.
        // A 2160-pixel screen with WW 1080 gives 2.
        coefScreen = (float)Screen.width / (float)WW;
        // Handlers are added on each enable and removed in OnDisable, so every enable/disable pair
        // adds and removes one subscription.
        EasyTouch.On_Swipe += On_Swipe;
        EasyTouch.On_SwipeStart += On_SwipeStart;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;
    }
 
    void UnsubscribeEvent()
    {
        EasyTouch.On_Swipe -= On_Swipe;
        EasyTouch.On_SwipeStart -= On_SwipeStart;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
    }
 
    void On_SwipeStart(Gesture gesture)
    {
    }
 
    void BT_Return()
    {
        DoTween();    
    }
 
 
 
    void On_SwipeEnd(Gesture gesture)
    {
        if(canSwipe && canSwipeManual)
        { 
            // Drags shorter than WW / 2.2 in screen pixels (about 490 for WW 1080) snap back to
            // the current page.
            if (Mathf.Abs(gesture.startPosition.x - gesture.position.x) > WW / 2.2f)
            {
                //Левый
                if (gesture.swipe.ToString() == "Left")
                {
                    // A leftward finger swipe advances to the next page, and a rightward one goes
                    // back.
                    MoveRight();
                    StartCoroutine(Canswipe());
                }
                else if (gesture.swipe.ToString() == "Right")
                {
                    MoveLeft();
                    StartCoroutine(Canswipe());
                }
                else
                {
                    BT_Return();
                    StartCoroutine(Canswipe());
                }
            }
            else
            {
                BT_Return();
                StartCoroutine(Canswipe());
            }
        }
 
    }
 
    /// <summary>
    /// Several callers can start this at once. Each run sets canSwipe back to true after its own
    /// 0.5 s.
    /// </summary>
    public IEnumerator Canswipe()
    {
        canSwipe = false;
        yield return new WaitForSeconds(0.5f);
        canSwipe = true;
    }
 
    void On_Swipe(Gesture gesture)
    {
        if (canSwipeManual)
        { 
            // Blocks button clicks for the whole drag.
            canClickButton = false;
            // del turns the drag from screen pixels into page units. z is a further damped pull
            // used at the ends of the strip. With coefScreen 2 and a 200-pixel rightward drag, del
            // is 100 and z is 25.
            float minus = -(gesture.startPosition.x - gesture.position.x);
            float del = (minus) / coefScreen;
            float z = del / coefScreen / 2;
            float step = gesture.startPosition.x - gesture.position.x;
 
            // The fraction of a page left to travel sets the snap duration. A 270-pixel drag with
            // WW 1080 gives 0.75, and any drag past half a page is clamped to 0.5.
            time = (WW - Mathf.Abs(step)) / WW;
            if (time < 0.5f)
                time = 0.5f;
 
            if (gesture.swipe != EasyTouch.SwipeDirection.Other)
            {
                // Leftward drags give a negative del, so this check limits only rightward drags.
                if(del < WW)
                {
                    // On the first page a rightward drag (step < 0) follows the damped z, and on
                    // the last page a leftward drag (step > 0) does. Every other drag follows del
                    // directly.
                    if (curToggle == 0)
                    {
                        if (step < 0)
                            menus.transform.localPosition = new Vector3(-WW * curToggle + z, menus.transform.localPosition.y, menus.transform.localPosition.z);
                        else
                            menus.transform.localPosition = new Vector3(-WW * curToggle + del, menus.transform.localPosition.y, menus.transform.localPosition.z);
                    }
                    else if (curToggle == countOfStages - 1)
                    {
 
                        if (step > 0)
                            menus.transform.localPosition = new Vector3(-WW * curToggle + z, menus.transform.localPosition.y, menus.transform.localPosition.z);
                        else
                            menus.transform.localPosition = new Vector3(-WW * curToggle + del, menus.transform.localPosition.y, menus.transform.localPosition.z);
                    }
                    else
                    {
                        menus.transform.localPosition = new Vector3(-WW * curToggle + del, menus.transform.localPosition.y, menus.transform.localPosition.z);
                    }
                }
            }
        }
    }
}
