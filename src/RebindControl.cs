/*
 * Holds Inspector references for one rebindable action and has no behaviour of its own. These are
 * a title plus, for two keyboard bindings and one gamepad binding, a label and rebind, clear and
 * reset buttons.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class RebindControl : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI ButtonKeyboard0Text;
    public Button ButtonKeyboard0Rebind;
    public Button ButtonKeyboard0Clear;
    public Button ButtonKeyboard0Reset;
        
    public TextMeshProUGUI ButtonKeyboard1Text;
    public Button ButtonKeyboard1Rebind;
    public Button ButtonKeyboard1Clear;
    public Button ButtonKeyboard1Reset;
        
    public TextMeshProUGUI ButtonGamepadText;
    public Button ButtonGamepadRebind;
    public Button ButtonGamepadClear;
    public Button ButtonGamepadReset;
}
