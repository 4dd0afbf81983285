/*
 * Loads the classic, endless or puzzle scene by name; each name must be in the build's scene list.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public void ClassicButton()
    {
        SceneManager.LoadScene("ClassicGame");
    }

    public void EndlessButton()
    {
        SceneManager.LoadScene("EndlessGame");
    }


    public void PuzzleButton()
    {
        SceneManager.LoadScene("PuzzleGame");
    }
}
