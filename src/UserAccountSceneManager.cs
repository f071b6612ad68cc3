/*
 * Runs an account screen that links an email account, signs in to one, or resets its password
 * through an OrionCloud found in the scene. Start shows the secured panel when a cached linked
 * email exists, otherwise the registration form. Button handlers check the input, show a loading
 * overlay and call OrionCloud with success and error callbacks. A successful register or sign-in
 * sets the static welcome flag and returns to main_menu after a delay. ShowToastMessage keeps one
 * timer, so only the latest toast clears the text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LORDAVIO.Cloud.API;

public class UserAccountSceneManager : MonoBehaviour
{
    [Header("Section Roots")]
    public GameObject rootSecured;
    public GameObject rootUnsecured;
    public GameObject sectionNew;
    public GameObject sectionExisting;
    public GameObject sectionForgot;
    public GameObject rootLoading;

    [Header("New Registration")]
    public InputField inEmailNew;
    public InputField inPassword1;
    public InputField inPassword2;

    [Header("Sign In")]
    public InputField inEmailSignIn;
    public InputField inPasswordSignIn;

    [Header("Forgot")]
    public InputField inEmailForgot;

    [Header("Secured")]
    public Text txtEmailSecured;
    public Text txtEmailVerified;

    [Header("Toast")]
    public Text txtToast;

    private OrionCloud _oc;
    private Coroutine _toastTimer;

    /// <summary>
    /// Static, so it outlives this scene. Start resets it and DoneAndExit sets it, so it is true
    /// only after a register or sign-in succeeded here.
    /// </summary>
    public static bool welcome = false;

    void Start()
    {
        welcome = false;

        // _oc must be set before GetCachedLinkedEmailAccount below, which forwards to it.
        _oc = GameObject.FindObjectOfType<OrionCloud>();
        if (string.IsNullOrEmpty(GetCachedLinkedEmailAccount()) == false)
        {
            SwitchToSection(rootSecured);
        }
        else
        {
            SwitchToSection(rootUnsecured, sectionNew);
        }
        UpdateUI();
    }
    void Update()
    {
        // Escape from the forgot panel returns to sign-in; from any other panel it leaves the
        // scene.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (sectionForgot.activeSelf == true)
            {
                ClickCancelResetPassword();
            }
            else
            {
                ClickBack();
            }
        }
    }

    void UpdateUI()
    {
        string email = GetCachedLinkedEmailAccount();
        txtEmailSecured.text = email;
    }

    void EnableLoading(bool loadingOn)
    {
        rootLoading.SetActive(loadingOn);
    }

    /// <summary>
    /// Hides both roots and all three sections first, so only the passed root and optional section
    /// end up visible; a null argument leaves that slot hidden.
    /// </summary>
    void SwitchToSection(GameObject root, GameObject section = null)
    {
        rootSecured.SetActive(false);
        rootUnsecured.SetActive(false);
        sectionNew.SetActive(false);
        sectionExisting.SetActive(false);
        sectionForgot.SetActive(false);

        if (root)
        {
            root.SetActive(true);
        }
        if (section)
        {
            section.SetActive(true);
        }
    }

    public void ClickRegister()
    {  
        string newEmail = inEmailNew.text;
        string newPassword1 = inPassword1.text;
        string newPassword2 = inPassword2.text;

        // Checks run in order (length, match, email), so only the first failing rule is shown. For
        // example, passwords "abc" and "abd" report the length error, not the mismatch.
        if (newPassword1.Length < 4)
        {
            ShowToastMessage("Password must be at least 4 characters", false, 4f);
        }
        else if (newPassword1 != newPassword2)
        {
            ShowToastMessage("Passwords do not match", false, 4f);
        }
        else
        {
            if (string.IsNullOrEmpty(newEmail))
            {
                ShowToastMessage("Please enter a valid email address", false, 4f);
            }
            else
            {
                EnableLoading(true);

                // The overlay stays on after success, because DoneAndExit keeps it until the scene
                // changes; only the error path turns it off.
                _oc.LinkEmailAccount(newEmail, newPassword1,
                    () => 
                    {
                        StartCoroutine(DoneAndExit("Done! Please check your email for verification message."));
                    },
                    error => 
                    {
                        // Both 40212 and 40307 move the user to the sign-in section; any other
                        // code keeps the registration form.
                        if (error.errorCode == 40212 || error.errorCode == 40307)
                        {
                            ShowToastMessage("Account already exists. Try signing in.", false, 5f);
                            SwitchToSection(rootUnsecured, sectionExisting);
                        }
                        else
                        {
                            ShowToastMessage("Failed to register! Please check you email address and make sure you are online.", false, 5f);
                        }
                        EnableLoading(false);
                    }
                );
            }
        }
    }

    /// <summary>
    /// The toast is set to last 5 s, but main_menu loads after 3.5 s of real time, unaffected by
    /// Time.timeScale. welcome is set before the load.
    /// </summary>
    IEnumerator DoneAndExit(string message)
    {
        EnableLoading(true);
        ShowToastMessage(message, true, 5f);
        welcome = true;
        yield return new WaitForSecondsRealtime(3.5f);
        SceneManager.LoadSceneAsync("main_menu");
    }

    public void ClickSignIn()
    {
        string registeredEmail = inEmailSignIn.text;
        string registeredPassword = inPasswordSignIn.text;

        if (string.IsNullOrEmpty(registeredEmail))
        {
            ShowToastMessage("Please enter a valid email address", false, 4f);
        }
        else
        {
            EnableLoading(true);
            _oc.RestoreEmailAccount(registeredEmail, registeredPassword,
                () => 
                { 
                    StartCoroutine(DoneAndExit("Sign In Succeeded. Welcome!"));
                },
                error =>
                {
                    // Only 40307 gets the password-specific text; every other error shows a
                    // generic failure.
                    if (error.errorCode == 40307)
                    {
                        ShowToastMessage("Incorrect password.", false, 4f);
                    }
                    else
                    {
                        ShowToastMessage("Failed to restore account.", false, 4f);
                    }
                    EnableLoading(false);
                }
            );
        }
    }

    public void ClickForgotPassword()
    {
        // Copies the sign-in email only when it is non-empty; otherwise any earlier entry in the
        // forgot field is kept.
        if(!string.IsNullOrEmpty(inEmailSignIn.text))
        {
            inEmailForgot.text = inEmailSignIn.text; // pre-fill with user's email
        }
        SwitchToSection(rootUnsecured, sectionForgot);
    }

    public void ClickResetPassword()
    {
        string registeredEmail = inEmailForgot.text;
        if (string.IsNullOrEmpty(registeredEmail))
        {
            ShowToastMessage("Please enter a valid email address", false, 4f);
        }
        else
        {
            EnableLoading(true);
            _oc.ResetPasswordEmailAccount(registeredEmail,
                () => 
                {
                    ShowToastMessage("We sent you an Email to reset your password.", true, 5f);
                    SwitchToSection(rootUnsecured, sectionExisting);
                    // Clears the old entry so the sign-in form does not hold the previous
                    // password.
                    inPasswordSignIn.text = string.Empty;
                    EnableLoading(false);
                },
                error =>
                {
                    ShowToastMessage("Failed reset password.", false, 4f);
                    EnableLoading(false);
                }
            );
        }
    }

    public void ClickCancelResetPassword()
    {
        SwitchToSection(rootUnsecured, sectionExisting);
    }

    public void ClickSwitchToRegister()
    {
        SwitchToSection(rootUnsecured, sectionNew);
    }

    public void ClickSwitchToExisting()
    {
        SwitchToSection(rootUnsecured, sectionExisting);
    }

    public void ClickBack()
    {
        EnableLoading(true);
        SceneManager.LoadSceneAsync("main_menu");
    }

    string GetCachedLinkedEmailAccount()
    {
        return _oc.GetCachedLinkedEmailAccount();
    }

    void ShowToastMessage(string msg, bool success = false, float time = 4f)
    {
        txtToast.text = msg;
        txtToast.color = success ? Color.green : Color.red;
        // Stopping the earlier timer keeps it from blanking a newer toast. For example, a 5 s
        // toast followed 2 s later by a 4 s one stays visible 4 s more, not 3.
        if (_toastTimer != null)
        {
            StopCoroutine(_toastTimer);
        }
        _toastTimer = StartCoroutine(_ToastTimer(time));
    }

    /// <summary>
    /// Waits in real time, so toasts still expire while timeScale is zero.
    /// </summary>
    IEnumerator _ToastTimer(float t)
    {
        yield return new WaitForSecondsRealtime(t);
        txtToast.text = string.Empty;
    }
}
