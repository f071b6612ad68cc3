/*
 * Exposes inspector settings for borderless window handling as public fields; the class defines no
 * methods.
 */
using UnityEngine;
using Rewired;


public class Window : MonoBehaviour
{
    public bool FullyAutoBorderless = false;

    #region Borderless
    public bool QuickAutoBorderless = true;
    public bool SilenceWarnings = false;
    public bool AutoFixAfterResizing = true;
    public bool StabilizeQuickChanges = true;
    public Vector2 SizeReset = new Vector2(120, 90);
    public bool FocusResetOnClick = false;
    public bool AllowSizeResettingBeforeExit = false;
    #endregion
}
