/*
 * Runs an alarm-clock character that is moved by physics, and ends play with a win or a loss.
 * Collision and trigger callbacks update two contact counters and set animator states. Update
 * checks the counters each frame to detect a win. A collision with a "spyke" or "electricity"
 * object stops tapping and freezes the body with a failure animation. Any other collision plays an
 * impact sound and effect, chosen by speed, and turns the effect toward the side that was hit.
 */
using UnityEngine;

public class Alarmy : MonoBehaviour
{
    public GameObject FX;
    Rigidbody2D rb;
    Animator ani;
    bool isCollected;
    CircleCollider2D col;
    public GameObject alarmy_fx;
    bool isWin;

    /// <summary>
    /// Number of "monster" triggers overlapping now. It goes up on trigger enter and down on
    /// trigger exit.
    /// </summary>
    int monsterCollided;
    /// <summary>
    /// Number of non-monster colliders in contact, counted on enter and exit. A win needs this and
    /// monsterCollided to be positive in the same frame.
    /// </summary>
    int floorCollided;

    /// <summary>
    /// World-space angle that Update writes to the effect every frame, so the effect keeps the
    /// impact direction however the body spins.
    /// </summary>
    Vector3 localRotFX = Vector3.zero;
    void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody2D>();
        ani = gameObject.GetComponent<Animator>();
    }



    // Update is called once per frame
    void Update()
    {
        // isWin makes this block run only once. After that, the block below keeps easing the
        // camera.
        if (floorCollided > 0 && monsterCollided > 0 && !isWin)
        {
            isWin = true;
            Universe.instance.canTap = false;
            Universe.instance.timerStop = true;

            gameObject.transform.rotation = Quaternion.identity;

            // Kinematic stops gravity and collisions from moving the body during the win
            // animation.
            rb.bodyType = RigidbodyType2D.Kinematic;
            ani.SetInteger("state", 3);
        }

        if (isWin)
        {
            // Each frame, the camera moves a fraction of the remaining distance (deltaTime × 1)
            // toward a point 1 unit left of and 2 units above the alarm. It keeps z at -10. The
            // zoom below eases toward 3.5 the same way.
            Universe.instance.gameObject.transform.position = Vector3.Lerp(Universe.instance.gameObject.transform.position, new Vector3(gameObject.transform.position.x - 1f, gameObject.transform.position.y + 2 , -10), Time.deltaTime * 1f);
            Universe.instance.gameObject.GetComponent<Camera>().orthographicSize = Mathf.Lerp(Universe.instance.gameObject.GetComponent<Camera>().orthographicSize, 3.5f, Time.deltaTime * 1f);
        }

        alarmy_fx.transform.eulerAngles = localRotFX;
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if(coll.collider.tag == "spyke")
        {
            Universe.instance.canTap = false;
            gameObject.transform.rotation = Quaternion.identity;
            rb.bodyType = RigidbodyType2D.Kinematic;
            gameObject.GetComponent<CircleCollider2D>().isTrigger = true;

            ani.SetInteger("state", 4);
        }
        else if (coll.gameObject.tag == "electricity")
        {
            
            Universe.instance.canTap = false;

            gameObject.transform.rotation = Quaternion.identity;
            rb.bodyType = RigidbodyType2D.Kinematic;
            ani.SetInteger("state", 2);
            gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        }
        else
        {
            // Impact tiers by speed. For example, a magnitude of 7 selects state 1 and
            // "contact_alarmy_1". At 4 or below, no state or sound is set, but DoFX still updates
            // the angle.
            if(rb.velocity.magnitude > 4 && rb.velocity.magnitude <= 6) {
                alarmy_fx.GetComponent<Animator>().SetInteger("state", 0);
                SoundManager.PlaySfx("contact_alarmy_0");
            }
                  
            else if (rb.velocity.magnitude > 6 && rb.velocity.magnitude <= 8) {
                SoundManager.PlaySfx("contact_alarmy_1");
                alarmy_fx.GetComponent<Animator>().SetInteger("state", 1);
            } 
            else if (rb.velocity.magnitude > 8 && rb.velocity.magnitude <= 10) {
                alarmy_fx.GetComponent<Animator>().SetInteger("state", 2);
                SoundManager.PlaySfx("contact_alarmy_2");
            }
            else if (rb.velocity.magnitude > 10) {
                alarmy_fx.GetComponent<Animator>().SetInteger("state", 3);
                SoundManager.PlaySfx("contact_alarmy_3");
            }
            localRotFX = DoFX(coll);
            
        }
       

        // Spike and electricity hits are counted here too, because only "monster" is excluded.
        if (coll.collider.tag != "monster")
        {
            floorCollided++;
        }
    }


    /// <summary>
    /// Maps the first contact point's offset from the centre to a rotation. An x offset beyond ±0.1
    /// means left or right. A y offset beyond ±0.2 means below or above. For example, an offset of
    /// (-0.3, 0.5) gives -135. With no contacts, or an offset inside both dead zones, the result is
    /// zero.
    /// </summary>
    Vector3 DoFX(Collision2D coll)
    {
        Vector3 angles = Vector3.zero;
        if (coll.contacts.Length != 0)
        {
            if (coll.contacts[0].point.x - transform.position.x < -0.1)
            {
                if (coll.contacts[0].point.y - transform.position.y < -0.2)
                {
                    angles = new Vector3(0, 0, -45);
                }
                else if (coll.contacts[0].point.y - transform.position.y > 0.2)
                {
                    angles = new Vector3(0, 0, -135);
                }
                else
                {
                    angles = new Vector3(0, 0, -90);
                }
            }
            else if (coll.contacts[0].point.x - transform.position.x > 0.1)
            {
                if (coll.contacts[0].point.y - transform.position.y < -0.2)
                {
                    angles = new Vector3(0, 0, 45);
                }
                else if (coll.contacts[0].point.y - transform.position.y > 0.2)
                {
                    angles = new Vector3(0, 0, 135);
                }
                else
                {
                    angles = new Vector3(0, 0, 90);
                }
            }
            else
            {
                if (coll.contacts[0].point.y - transform.position.y < -0.2)
                {
                    angles = Vector3.zero;
                }
                else if (coll.contacts[0].point.y - transform.position.y > 0.2)
                {
                    angles = new Vector3(0, 0, 180);
                }
            }
        }
      

        return angles;
    }
    void OnCollisionExit2D(Collision2D coll)
    {
     
        // Mirrors the increment in OnCollisionEnter2D, so floorCollided falls back once the alarm
        // leaves the surface.
        if (coll.collider.tag != "monster")
        {
            floorCollided--;
        }
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.tag == "monster") monsterCollided--;
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if(coll.tag == "monster")
        {
            monsterCollided++;
        }

        if (coll.tag == "electricity")
        {
            gameObject.transform.rotation = Quaternion.identity;
            rb.bodyType = RigidbodyType2D.Kinematic;
            ani.SetInteger("state", 2);
            gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
            Universe.instance.canTap = false;
        }

        if (coll.tag == "coffee" && !isCollected)
        {
            Universe.instance.isCollectedCoffee = true;
            // Sets the shared coffee flag and switches the coffee object's animator to state 1.
            coll.gameObject.GetComponent<Animator>().SetInteger("state", 1);

        }
    }

    public void LetsPlay()
    {
        Universe.instance.canTap = true;
    }

    public void Win()
    {
        // Wakes the first Monster found in the scene.
        FindObjectOfType<Monster>().Wakeup();
    }

    public void Lose()
    {
        Universe.instance.isLose = true;
    }

    public void DoPop()
    {
        FX.SetActive(true);
    }
}
