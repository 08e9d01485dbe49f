/*
 * Waits four seconds after the scene starts, then loads the scene at build index 1 through a
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SyranexSplashScreen : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(LoadNextScene());
    }

    IEnumerator LoadNextScene()
    {
        yield return new WaitForSeconds(4);
        SceneManager.LoadScene(1);
    }
}
