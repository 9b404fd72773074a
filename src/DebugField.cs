/*
 * Prompt with a message and a text input. Message is copied to the label every frame, so changing
 * it updates the display. Close and Cancel hide the prompt and call CallBack with an empty string
 * and false, while OK hides it and passes the typed text and true.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugField : MonoBehaviour
{
    public TextMeshProUGUI MessageText;
    public TMP_InputField2 Input;
    public Button CloseButton;
    public Button OKButton;
    public Button CancelButton;

    public string Message;
    public Action<string, bool> CallBack;

    void Start()
    {
        UpdateText();
        CloseButton.onClick.AddListener(Close);
        CancelButton.onClick.AddListener(Close);
        OKButton.onClick.AddListener(OK);
    }

    void Update()
    {
        UpdateText();
    }

    private void UpdateText()
    {
        MessageText.text = Message;
    }

    private void Close()
    {
        gameObject.SetActive(false);
        // CallBack must be assigned before any button is pressed.
        CallBack(string.Empty, false);
    }

    private void OK()
    {
        gameObject.SetActive(false);
        CallBack(Input.text, true);
    }
}
