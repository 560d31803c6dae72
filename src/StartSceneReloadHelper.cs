using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Made by StartSceneManager.RestartGame after it clears everything: waits a frame for the
/// destroyed objects to go, then loads the start scene again and removes itself.
/// </summary>
public class StartSceneReloadHelper : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return null;
        SceneManager.LoadScene("StartScene");
        Destroy(gameObject);
    }
}
