/*
 * Hides InitPanel when MainMenuClassigGame is called.
 */
using UnityEngine;

public class MainController : MonoBehaviour
{
    public GameObject InitPanel;

    public void MainMenuClassigGame()
    {
        InitPanel.SetActive(false);
    }

}
