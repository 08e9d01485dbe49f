/*
 * Attaches a settable Name string to a game object.
 */
using UnityEngine;

public class SyranexTopic : MonoBehaviour
{
    public string Name { get; set; }
}
