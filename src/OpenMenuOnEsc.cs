/*
 * On the main-menu input, opens MainMenu if it is set and not showing; otherwise asks GameData to
 * close the current menu.
 */
using UnityEngine;

public class OpenMenuOnEsc : MonoBehaviour
{
    public GameObject MainMenu;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (GameInputManager.MainMenuPressed)
        {
            // Unity's object test also treats a destroyed MainMenu as absent.
            if (MainMenu && !MainMenu.activeInHierarchy)
            {
                MainMenu.SetActive(true);
            }
            else if (GameData.Instance != null)
            {
                GameData.Instance.CloseMenu();
            }
        }
    }
    
    public void OnCloseClicked()
    {
        if (MainMenu && !MainMenu.activeInHierarchy)
        {
            MainMenu.SetActive(false);
        }
        else
        {
            GameData.Instance.CloseMenu();
        }
    }
    
}
