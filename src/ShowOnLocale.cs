using UnityEngine;
using UnityEngine.Localization.Settings;

/// <summary>
/// Turns ToShow on only while the selected locale code is exactly "zh".
/// </summary>
public class ShowOnLocale : MonoBehaviour
{
    public GameObject ToShow;

    private UnityEngine.Localization.Locale _oldLocale;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        // Reference comparison, so the check runs once per locale change and not every frame.
        if (_oldLocale != LocalizationSettings.SelectedLocale)
        {
            _oldLocale = LocalizationSettings.SelectedLocale;
            // Locale codes with a region, such as "zh-Hans", do not equal "zh" and hide the
            // object.
            ToShow.SetActive(LocalizationSettings.SelectedLocale.Identifier.Code == "zh");
        }
    }
}
