/*
 * Base for overlay pages that register and clear their own selectables.
 */
using UnityEngine;

public abstract class NewYouPage: MonoBehaviour
{
    public NewYouOverlay Parent;
    public abstract void InitSelectables();
    public abstract void ClearSelectables();
}
