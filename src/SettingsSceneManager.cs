/*
 * Settings menu controller: on Awake it sends the player back to StartScene if that has not run,
 * otherwise it frees unused assets; UI handlers switch scenes or store the language code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingsSceneManager : MonoBehaviour {

    [SerializeField] Canvas uiCanvas;
    void Awake()
    {
        if (!BlitzHelper.startSceneRan)
        {
            SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
        }else{
            Resources.UnloadUnusedAssets();
        }
    }

    public void startGame()
    {
        SceneManager.LoadScene("ConnectionScene", LoadSceneMode.Single);
    }

    public void setLanguage(string langCode)
    {
        Settings.language = langCode;
    }
    public void testBattlePressed(){
        SceneManager.LoadScene("TestBattleSetup", LoadSceneMode.Single);
    }
}
