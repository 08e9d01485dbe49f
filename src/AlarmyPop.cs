/*
 * Scatters each part with a random impulse when it starts, then flags the shared game state as
 * lost after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlarmyPop : MonoBehaviour
{
    public List<Rigidbody2D> parts = new List<Rigidbody2D>();
    void Start()
    {
        foreach (var item in parts)
        {
            item.AddForce(new Vector3(Random.Range(-15, 15) * 50,-Random.Range(-15, 15) * 50,0));
        }
        StartCoroutine(c_Lose());
    }


    IEnumerator c_Lose()
    {
        yield return new WaitForSeconds(0.5f);
        Universe.instance.isLose = true;
    }
}
