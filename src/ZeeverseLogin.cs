/*
 * A login and registration panel is driven here: two tabs that swap with LeanTween fade and resize
 * animations, form checks, and requests to ZeeverseApi. A caller passes a callback to
 * TryLoginUsingSessionToken; when both stored tokens exist a refresh is tried, otherwise the form
 * is shown. A successful login or refresh writes the new tokens to ZeeverseApi session fields,
 * saves PlayerPrefs, then runs that callback once and clears it. An accepted registration switches
 * to the login tab, copies the new credentials there and calls OnLogin. Keyboard events from
 * GlobalInputManager are handled only while the component is enabled, and isLoggingIn and
 * isRegistering block repeated submits while a request is pending.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using System.Net.Mail;

public class ZeeverseLogin : MonoBehaviour
{
    public GameObject Content;

    [Header("Login page")]
    public Color activeColor;
    /// <summary>
    /// Title colour of the tab not showing, while activeColor marks the selected one.
    /// </summary>
    public Color pasiveColor;
    public TMP_Text loginText;
    public TMP_Text registerText;

    public GameObject RegisterTab;
    public GameObject LoginTab;

    public GameObject Wait;
    public GameObject LoginButton;

    public TMP_InputField Email;
    public TMP_Text errorEmail;
    public TMP_InputField Password;
    public TMP_Text errorPassword;
    public TMP_Text errorGlobal;
    public Image eyeGraphics;

    public TMP_Text recoverPassword;

    public UICheckbox RememberMe;

    [Header("Register page")]
    public TMP_InputField registerUsername;
    public TMP_Text registerErrorUsername;
    public TMP_InputField registerEmail;
    public TMP_Text registerErrorEmail;
    public TMP_InputField registerPassword;
    public TMP_Text registerErrorPassword;
    public TMP_InputField registerRepeatPassword;
    public TMP_Text registerRepeatErrorPassword;
    public TMP_Text registerErrorGlobal;
    public GameObject RegisterButton;
    public GameObject RegisterWait;

    /// <summary>
    /// The height the Content rect takes for each tab; only y is changed and the width is kept.
    /// </summary>
    public float registerSize = 603.6f;
    public float loginSize = 603.6f;

    /// <summary>
    /// Set only by TryLoginUsingSessionToken, then run at most once and cleared by OnRefresh or
    /// OnLogin; a login that started without that call runs no callback.
    /// </summary>
    private Action _onLoggedIn;
    /// <summary>
    /// True from a validated OnLogin until its reply arrives, and while true further OnLogin calls
    /// return at once.
    /// </summary>
    private bool isLoggingIn;
    /// <summary>
    /// Chooses which form the Tab and Enter keys act on.
    /// </summary>
    private bool isRegisterPage;
    /// <summary>
    /// True while the password is shown as plain text.
    /// </summary>
    private bool eyeIsOn;

    /// <summary>
    /// While a registration request is pending, neither tab switch nor a second OnRegister runs, so
    /// the form can't be swapped out from under the request.
    /// </summary>
    private bool isRegistering;

    /// <summary>
    /// The login tab is made inactive first because OnPressedLoginTab returns early when that tab
    /// is already active, so the instant switch below always runs and resets both tabs.
    /// </summary>
    private void OnEnable()
    {
        GlobalInputManager.OnKeyboardPressed += OnKeyboardPressed;

        LoginTab.gameObject.SetActive(false);
        OnPressedLoginTab(true);
    }

    private void OnDisable()
    {
        // Matches the subscription in OnEnable, so a disabled panel no longer reacts to keys.
        GlobalInputManager.OnKeyboardPressed -= OnKeyboardPressed;
    }

    /// <summary>
    /// An editor context-menu entry that prints the stored access token to the console.
    /// </summary>
    [ContextMenu("Show Token")]
    public void LogAccessToken()
    {
        Debug.Log(ZeeverseApi.SessionAccessToken);
    }

    public void OnPressedLoginTab(bool instant = false)
    {
        // Outside play mode the switch is skipped while either tab is still tweening.
        if (!Application.isPlaying)
        {
            if (LeanTween.isTweening(RegisterTab) || LeanTween.isTweening(LoginTab))
            {
                return;
            }
        }

        if (LoginTab.activeSelf)
        {
            return;
        }
        if (isRegistering)
        {
            return;
        }

        // The page flag changes at once, before any animation ends, so keys act on the login form
        // right away.
        isRegisterPage = false;

        {
            registerText.color = pasiveColor;
            loginText.color = activeColor;

            RectTransform rectTransform = Content.GetComponent<RectTransform>();
            // sizeDelta is a struct copy, so only sizeData.y changes until it is written back to
            // the rect.
            var sizeData = rectTransform.sizeDelta;
            sizeData.y = loginSize;

            CanvasGroup canvasGroup = RegisterTab.GetComponent<CanvasGroup>();
            // Running tweens on the register tab and on Content are stopped, so a half-done switch
            // the other way cannot finish on top of this one.
            LeanTween.cancel(canvasGroup.gameObject);
            LeanTween.cancel(rectTransform.gameObject);

            // The register tab fades out over 0.25s in both modes; in instant mode it is
            // deactivated right below as well.
            LeanTween.alphaCanvas(canvasGroup, 0, 0.25f).setOnComplete(() =>
            {
                RegisterTab.gameObject.SetActive(false);
            });
            // In instant or edit mode the size, visibility and alpha are set directly, with no
            // waiting on tweens.
            if (instant || !Application.isPlaying)
            {
                rectTransform.sizeDelta = sizeData;
                LoginTab.gameObject.SetActive(true);
                LoginTab.GetComponent<CanvasGroup>().alpha = 1f;

                RegisterTab.gameObject.SetActive(false);
            }
            else
            {
                // Animated path: Content resizes over 0.5s with sine easing, then the login tab
                // turns on at alpha 0 and fades to 1 over 0.25s.
                LeanTween
                .size(rectTransform, sizeData, 0.5f).setEaseInOutSine()
                .setOnComplete(() =>
                {
                    LoginTab.gameObject.SetActive(true);

                    CanvasGroup loginCanvasGroup = LoginTab.GetComponent<CanvasGroup>();
                    loginCanvasGroup.alpha = 0f;
                    LeanTween.alphaCanvas(loginCanvasGroup, 1, 0.25f);
                });
            }
        }
    }

    public void OnPressedRegisterTab(bool instant = false)
    {
        if (!Application.isPlaying)
        {
            if (LeanTween.isTweening(RegisterTab) || LeanTween.isTweening(LoginTab))
            {
                return;
            }
        }

        if (RegisterTab.activeSelf)
        {
            return;
        }
        if (isRegistering)
        {
            return;
        }

        isRegisterPage = true;

        {
            registerText.color = activeColor;
            loginText.color = pasiveColor;

            // The login tab is turned off at once here, while the login-direction switch waits for
            // its fade to finish.
            LoginTab.gameObject.SetActive(false);

            // The inputs are turned back on because OnRegister disables them, and a successful
            // registration never turns them on again.
            registerUsername.interactable = true;
            registerEmail.interactable = true;
            registerPassword.interactable = true;
            registerRepeatPassword.interactable = true;

            RectTransform rectTransform = Content.GetComponent<RectTransform>();
            var sizeData = rectTransform.sizeDelta;
            sizeData.y = registerSize;

            CanvasGroup canvasGroup = LoginTab.GetComponent<CanvasGroup>();
            LeanTween.cancel(canvasGroup.gameObject);
            LeanTween.cancel(rectTransform.gameObject);

            if (instant || !Application.isPlaying)
            {
                rectTransform.sizeDelta = sizeData;

                RegisterTab.gameObject.SetActive(true);
                RegisterTab.GetComponent<CanvasGroup>().alpha = 1f;

                LoginTab.gameObject.SetActive(false);
            }
            else
            {
                LeanTween.alphaCanvas(canvasGroup, 0, 0.25f).setOnComplete(() =>
                {
                    LoginTab.gameObject.SetActive(false);
                });

                LeanTween
                .size(rectTransform, sizeData, 0.5f).setEaseInOutSine()
                .setOnComplete(() =>
                {
                    RegisterTab.gameObject.SetActive(true);

                    CanvasGroup registerCanvasGroup = RegisterTab.GetComponent<CanvasGroup>();
                    registerCanvasGroup.alpha = 0f;
                    LeanTween.alphaCanvas(registerCanvasGroup, 1, 0.25f);
                });
            }
        }
    }

    private void OnKeyboardPressed(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // Only the performed phase acts, and a control that is not a key gives a null key code
        // that matches no case.
        if (ctx.performed)
        {
            switch ((ctx.control as UnityEngine.InputSystem.Controls.KeyControl)?.keyCode)
            {
                case UnityEngine.InputSystem.Key.Tab:
                    {
                        // The register form cycles email, password, repeat password, username and
                        // back to email.
                        if (isRegisterPage)
                        {
                            if (registerEmail.isFocused)
                            {
                                registerPassword.ActivateInputField();
                                registerEmail.DeactivateInputField();
                            }

                            if (registerPassword.isFocused)
                            {
                                registerRepeatPassword.ActivateInputField();
                                registerPassword.DeactivateInputField();
                            }

                            if (registerRepeatPassword.isFocused)
                            {
                                registerUsername.ActivateInputField();
                                registerRepeatPassword.DeactivateInputField();
                            }

                            if (registerUsername.isFocused)
                            {
                                registerEmail.ActivateInputField();
                                registerUsername.DeactivateInputField();
                            }
                        }
                        else
                        {
                            // On the login page Tab moves between Email and Password.
                            if (Email.isFocused)
                            {
                                Email.DeactivateInputField();
                                Password.ActivateInputField();
                            }

                            if (Password.isFocused)
                            {
                                Email.ActivateInputField();
                                Password.DeactivateInputField();
                            }
                        }
                        break;
                    }

                case UnityEngine.InputSystem.Key.Enter:
                case UnityEngine.InputSystem.Key.NumpadEnter:
                    {
                        // Enter submits whichever page is showing. OnLogin and OnRegister ignore
                        // repeats while their request is pending.
                        if (isRegisterPage)
                        {
                            OnRegister();
                        }
                        else
                        {
                            OnLogin();
                        }
                        break;
                    }

                case UnityEngine.InputSystem.Key.Escape:
                    {
                        // Escape drops focus from whichever field holds it, on either page.
                        if (Email.isFocused)
                        {
                            Email.DeactivateInputField();
                        }

                        if (Password.isFocused)
                        {
                            Password.DeactivateInputField();
                        }

                        if (registerEmail.isFocused)
                        {
                            registerEmail.DeactivateInputField();
                        }

                        if (registerPassword.isFocused)
                        {
                            registerPassword.DeactivateInputField();
                        }

                        if (registerRepeatPassword.isFocused)
                        {
                            registerRepeatPassword.DeactivateInputField();
                        }

                        if (registerUsername.isFocused)
                        {
                            registerUsername.DeactivateInputField();
                        }
                        break;
                    }
            }
        }
    }

    public void Show()
    {
        // Old errors are cleared and the password is hidden again each time the panel opens.
        ResetErrorTexts();

        eyeIsOn = false;
        RefreshEye();

        Content.gameObject.SetActive(true);
        // The email field is filled with the last stored username, and the checkbox with the
        // stored remember-me choice.
        Email.text = ZeeverseApi.SessionLastUsername;
        RememberMe.SetState(ZeeverseApi.SessionRememberMe);

        // Page addresses come from the connection profile for the current
        // ZeeverseApi.TargetServer.
        string recoverPage = GameManager.Instance.connectionProfile.GetRecoverPage(ZeeverseApi.TargetServer);
        string registerPage = GameManager.Instance.connectionProfile.GetRegisterPage(ZeeverseApi.TargetServer);

        // A null link from GameTextUtility turns into empty text instead of being passed to
        // SetText.
        recoverPassword.SetText(GameTextUtility.GetApplicationOpenLink(recoverPage, "recover_password", "6EBF3A", false) ?? "");
    }

    public void OnToggleEye()
    {
        eyeIsOn = !eyeIsOn;
        RefreshEye();
    }

    void RefreshEye()
    {
        // The eye icon is fully opaque while the password is shown and at half alpha while it is
        // hidden.
        eyeGraphics.color = eyeIsOn ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.50f);
        Password.inputType = eyeIsOn ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;

        // Turning the object off and on runs its disable and enable again, now with the new input
        // type.
        Password.gameObject.SetActive(false);
        Password.gameObject.SetActive(true);
    }

    public void Hide()
    {
        Content.gameObject.SetActive(false);
    }

    public void OnLogin()
    {
        if (isLoggingIn)
        {
            return;
        }

        // Both values are trimmed, so spaces around the password are not sent.
        string email = Email.text.Trim();
        string password = Password.text.Trim();

        ResetErrorTexts();

        // The checks stop at the first failure, so an empty password is not reported while the
        // email is invalid.
        if (!ValidateEmail(email, errorEmail))
        {
            return;
        }
        if (!ValidatePassword(password, errorPassword))
        {
            return;
        }

        // The password is hidden again before the request goes out.
        if (eyeIsOn)
        {
            eyeIsOn = false;
            RefreshEye();
        }

        LoginButton.SetActive(false);
        Wait.SetActive(true);
        // The busy flag is set just before the request, after every check has passed.
        isLoggingIn = true;
        AccountLogin(email, password);
    }

    public void OnGuestLogin()
    {
        // Only posts a system message and does not sign in.
        GameManager.AddSystemMessage("TODO", SystemMessages.MessageType.info);
    }

    /// <summary>
    /// Clears the error labels of both pages, not just the visible one.
    /// </summary>
    private void ResetErrorTexts()
    {
        errorGlobal.SetText("");
        errorEmail.SetText("");
        errorPassword.SetText("");

        registerErrorGlobal.SetText("");
        registerErrorEmail.SetText("");
        registerErrorPassword.SetText("");
        registerErrorUsername.SetText("");
        registerRepeatErrorPassword.SetText("");
    }

    private bool ValidateEmail(string data, TMP_Text text)
    {
        if (string.IsNullOrEmpty(data))
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("field_is_empty"));
            return false;
        }

        try
        {
            // The MailAddress constructor throws on a badly formed address, so "nobody" with no @
            // lands in the catch.
            _ = new MailAddress(data);
        }
        catch (Exception)
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("invalid_email_address"));
            return false;
        }

        return true;
    }

    private bool ValidatePassword(string data, TMP_Text text)
    {
        // Login only needs a non-empty password, with no length rule, unlike registration.
        if (string.IsNullOrEmpty(data))
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("field_is_empty"));
            return false;
        }

        return true;
    }

    private bool ValidateRegisterPassword(string data, TMP_Text text)
    {
        if (string.IsNullOrEmpty(data))
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("field_is_empty"));
            return false;
        }

        // After trimming, 7 characters fail and 8 pass; the 8 is also handed to the localized
        // message.
        if (data.Length < 8)
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("password_too_short", new object[] { 8 }));
            return false;
        }

        return true;
    }

    private bool ValidateNickname(string data, TMP_Text text)
    {
        if (string.IsNullOrEmpty(data))
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("enter_nickname"));
            return false;
        }

        // Names of 1 or 2 characters fail, and 3 passes.
        if (data.Length < 3)
        {
            text.SetText(GameManager.Localization.GetLocalizedValue("username_too_short", new object[] { 3 }));
            return false;
        }

        return true;
    }

    public void TryLoginUsingSessionToken(Action onLoggedIn)
    {
        _onLoggedIn = onLoggedIn;

        // A refresh needs both tokens, so if either one is empty the form is shown; the callback
        // is stored first either way.
        if (string.IsNullOrEmpty(ZeeverseApi.SessionAccessToken) || string.IsNullOrEmpty(ZeeverseApi.SessionRefreshToken))
        {
            Show();
        }
        else
        {
            AccountRefresh();
        }
    }

    public void AccountRefresh()
    {
        // Sends only the stored refresh token to get a new token pair.
        ZeeverseContracts.AccountRefresh refresh = new ZeeverseContracts.AccountRefresh() { refresh_token = ZeeverseApi.SessionRefreshToken };
        string data = JsonUtility.ToJson(refresh);

        ZeeverseApi.Post("account/refresh", null, data, OnRefresh, false);
    }

    private void OnRefresh(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        // The body is parsed before Success is checked, and the branch needs both a parsed
        // contract and its item.
        LoginResponseContract login = JsonUtility.FromJson<LoginResponseContract>(resp.text);

        if (resp.Success && login != null && login.item != null)
        {
            // The new pair replaces both stored tokens before the waiting callback runs.
            ZeeverseApi.SessionAccessToken = login.item.access_token;
            ZeeverseApi.SessionRefreshToken = login.item.refresh_token;

            PlayerPrefs.Save();

            if (_onLoggedIn != null)
            {
                _onLoggedIn();
                _onLoggedIn = null;
            }
        }
        else
        {
            // On failure the id and both tokens are blanked and saved, so the next
            // TryLoginUsingSessionToken goes straight to the form.
            ZeeverseApi.SessionId = "";
            ZeeverseApi.SessionAccessToken = "";
            ZeeverseApi.SessionRefreshToken = "";
            PlayerPrefs.Save();

            Show();
        }
    }

    /// <summary>
    /// Sends the credentials as given, since the checks and the busy flag are handled by OnLogin
    /// and not here.
    /// </summary>
    public void AccountLogin(string email, string password)
    {
        ZeeverseContracts.AccountLogin infoData = new ZeeverseContracts.AccountLogin() { email = email, password = password };
        string contract = JsonUtility.ToJson(infoData);

        ZeeverseApi.Post("account/login", null, contract, OnLogin);
    }

    /// <summary>
    /// JsonUtility maps fields by name, so these must match the keys of the login and refresh
    /// replies.
    /// </summary>
    [Serializable]
    public class LoginResponseContract
    {
        public string message;
        public LoginResponseItemContract item;
    }

    [Serializable]
    public class LoginResponseItemContract
    {
        public string id;
        public string access_token;
        public string refresh_token;
    }

    private void OnLogin(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        if (resp != null)
        {
            ZeeLogger.LogLoadingMessage($"Login response received (success: {resp.Success})");
        }

        // The button and spinner come back before the reply is parsed, so every outcome leaves the
        // form usable again.
        isLoggingIn = false;
        LoginButton.SetActive(true);
        Wait.SetActive(false);

        LoginResponseContract contract = null;
        if (resp != null)
        {
            contract = JsonUtility.FromJson<LoginResponseContract>(resp.text);
        }
        else
        {
            errorGlobal.SetText(GameManager.Localization.GetLocalizedValue("error_bad_response"));
            return;
        }

        if (contract == null)
        {
            // A null parse result becomes an empty contract, so the message checks below can read
            // it.
            contract = new LoginResponseContract();
        }

        if (!resp.Success)
        {
            // Only this exact server text maps to the localized wrong-credentials message; any
            // other non-empty message is shown as sent.
            if (contract.message == "Wrong credentials provided!")
            {
                errorGlobal.SetText(GameManager.Localization.GetLocalizedValue("error_wrong_credentials"));
            }
            else if (!String.IsNullOrEmpty(contract.message))
            {
                errorGlobal.SetText(contract.message ?? "");
            }
            else
            {
                errorGlobal.SetText(GameManager.Localization.GetLocalizedValue("error_bad_response"));
            }

            return;
        }
        else
        {
            if (contract.item != null)
            {
                // The checkbox is read when the reply arrives, and the stored username is the raw
                // field text, not the trimmed value that was sent.
                ZeeverseApi.SessionRememberMe = RememberMe.State;
                ZeeverseApi.SessionId = contract.item.id;
                ZeeverseApi.SessionAccessToken = contract.item.access_token;
                ZeeverseApi.SessionRefreshToken = contract.item.refresh_token;
                ZeeverseApi.SessionLastUsername = Email.text;

                PlayerPrefs.Save();

                // The callback runs after the session fields are stored and saved, so code in it
                // reads the values of this login.
                if (_onLoggedIn != null)
                {
                    _onLoggedIn();
                    _onLoggedIn = null;
                }

                // The panel hides after the callback has run.
                Hide();
            }
            else
            {
                errorGlobal.SetText(GameManager.Localization.GetLocalizedValue("error_bad_response"));
            }
        }
    }

    public void AccountCheck()
    {
        // The reply is only written to the log.
        ZeeverseApi.Get("account/check", null, OnAccountCheck);
    }

    public void GameSettings()
    {
        ZeeverseApi.Get("game/settings", null, OnGameSettings);
    }

    private void OnGameSettings(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        if (resp != null)
        {
            Debug.Log(resp.text);
        }
    }

    private void OnAccountCheck(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        if (resp != null)
        {
            Debug.Log(resp.text);
        }
    }

    public void OnRegister()
    {
        if (isRegistering)
        {
            return;
        }

        string email = registerEmail.text.Trim();
        string password = registerPassword.text.Trim();
        string passwordRepeat = registerRepeatPassword.text.Trim();
        string username = registerUsername.text.Trim();

        ResetErrorTexts();

        // Every register check writes to the shared global label, not the per-field labels, in the
        // order email, password, match, then name.
        if (!ValidateEmail(email, registerErrorGlobal))
        {
            return;
        }
        if (!ValidateRegisterPassword(password, registerErrorGlobal))
        {
            return;
        }
        // Both passwords are compared after trimming, so "secret12 " matches "secret12".
        if (password != passwordRepeat)
        {
            registerErrorGlobal.SetText(GameManager.Localization.GetLocalizedValue("passwords_does_not_match"));
            return;
        }
        if (!ValidateNickname(username, registerErrorGlobal))
        {
            return;
        }

        // The fields are locked and the button becomes a spinner until OnRegisterResponse runs.
        isRegistering = true;
        RegisterButton.SetActive(false);
        RegisterWait.SetActive(true);
        registerUsername.interactable = false;
        registerEmail.interactable = false;
        registerPassword.interactable = false;
        registerRepeatPassword.interactable = false;

        ZeeverseContracts.RegisterContract register = new ZeeverseContracts.RegisterContract()
        {
            email = email,
            password = password,
            username = username
        };

        string contract = JsonUtility.ToJson(register);
        ZeeverseApi.Post("account/register", null, contract, OnRegisterResponse);
    }

    /// <summary>
    /// Reads resp without a null check, unlike OnLogin.
    /// </summary>
    private void OnRegisterResponse(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        // The flag is cleared first because OnPressedLoginTab below returns at once while
        // isRegistering is true.
        isRegistering = false;
        if (resp.Success)
        {
            RegisterButton.SetActive(false);
            RegisterWait.SetActive(false);

            // Without an argument this is the animated switch in play mode.
            OnPressedLoginTab();

            // The raw register fields are copied over, and OnLogin trims and checks them again
            // before sending.
            Email.text = registerEmail.text;
            Password.text = registerPassword.text;
            // The remember-me box is cleared for this automatic sign-in.
            RememberMe.SetState(false);
            OnLogin();
        }
        else
        {
            // The server error text is shown as sent, and the button and fields are restored so
            // the form can be sent again.
            registerErrorGlobal.SetText(resp.error);
            RegisterWait.SetActive(false);
            RegisterButton.SetActive(true);

            registerUsername.interactable = true;
            registerEmail.interactable = true;
            registerPassword.interactable = true;
            registerRepeatPassword.interactable = true;
        }
    }
}
