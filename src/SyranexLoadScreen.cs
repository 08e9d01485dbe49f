/*
 * Holds a static SyranexLoadScreen instance slot and a load bar prefab reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Syranex.Sdk.Interface;
using Syranex.UI;

public class SyranexLoadScreen : MonoBehaviour
{
    public static SyranexLoadScreen Instance;
    public GameObject LoadBarPrefab;
}
