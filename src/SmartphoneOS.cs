/*
 * Runs a simulated phone shell in a Unity scene. At start it indexes the SmartphoneApp children of
 * rootApps, boots the game flow, imports cached progress and waits for a first sync, then holds a
 * slide-to-unlock screen before opening the home app. Each frame, Update drives the app bar, the
 * clock, the in-game notification queue, one pending native notification, per-app usage timing and
 * the save pipeline. App switches run one at a time as a coroutine guarded by _switchingApp, with
 * zoom transitions between app roots. Progress is exported into a bundle, cached as JSON in
 * ObscuredPrefs and pushed through an ISyncService whose result may commit, restore from the
 * server or force a version-error scene.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects an AudioSource on the same GameObject for PlaySound, and SmartphoneApp components as
/// direct children of rootApps.
/// </summary>
public class SmartphoneOS : MonoBehaviour
{
    /// <summary>
    /// Start makes this the current app, but ReturnHome reaches it only through GetApp, so it must
    /// also be a child of rootApps. Switches to or from it decide whether the app bar shows and
    /// whether _goBackApp is kept.
    /// </summary>
    public SmartphoneApp homeApp;
    public Transform rootApps;
    public Image wallpaper;

    [Header("Top Bar")]
    public Text txtClock;

    [Header("App Bar")]
    public Transform rootAppBar;
    public Text txtAppTitle;
    public Button buttonHome;
    public Button buttonBack;

    [Header("Notification")]
    public Transform rootNotification;
    public Image imgNotiIcon;
    public Text txtNotiText;
    public Button buttonNotiGoto;
    public Button buttonNotiClose;

    [Header("Boot/Shutdown Screen")] 
    public Transform rootBootscreen;
    public Transform rootShutdown;
    public Transform rootUnlock;
    public Slider unlockSlider;

    [Header("Sounds")]
    public AudioClip launchSound;
    public AudioClip unlockSound;

    /// <summary>
    /// First in, first out; index 0 is the entry on screen while rootNotification is active.
    /// </summary>
    private List<NOTIFICATION_DATA> _notificationQueue = new List<NOTIFICATION_DATA>();
    /// <summary>
    /// Keys are lowercased appids, so every lookup through GetApp is case-insensitive.
    /// </summary>
    private Dictionary<string, SmartphoneApp> _appsIndex = new Dictionary<string, SmartphoneApp>();
    /// <summary>
    /// Whole seconds spent in each app, keyed by lowercased appid. The startup read replaces it,
    /// and every cache write stores it.
    /// </summary>
    private Dictionary<string, long> _appsUsage = new Dictionary<string, long>();
    private List<SmartphoneApp> _apps = new List<SmartphoneApp>();
    /// <summary>
    /// True for the whole of a _SwitchApp transition. It blocks input, new switches and back
    /// navigation.
    /// </summary>
    private bool _switchingApp = false;
    private SmartphoneApp _currentApp;
    private SmartphoneApp _pendingApp;
    /// <summary>
    /// The app to return to when the current app has no back handling of its own; null whenever the
    /// switch started from home.
    /// </summary>
    private SmartphoneApp _goBackApp;
    /// <summary>
    /// Unscaled seconds left on the single pending native notification; a new schedule replaces the
    /// old one.
    /// </summary>
    private float _waitNativeNoti = 0;
    private NATIVE_NOTIFICATION_INFO _nativeNoti = null;
    /// <summary>
    /// Unscaled seconds since the last OnAppSessionStart, counted only once the system is ready.
    /// </summary>
    private float _appSessionTime = 0;
    private bool _systemReady = false;
    /// <summary>
    /// Decided when the game pauses and read on resume to show the unlock screen and then an ad.
    /// </summary>
    private bool _resumeWithAd = false;
    private OrionCloud _oc;
    public static bool initNotificationsDone = false;
    private bool _data_processing_enabled = true;
    /// <summary>
    /// Set in Awake; if several instances exist, the last one to wake is stored.
    /// </summary>
    public static SmartphoneOS instance;

    private void Awake()
    {
        instance = this;  
    }
    
    /// <summary>
    /// The boot order matters. Apps are indexed and initialised before the game flow, and cached
    /// progress is imported only after both exist, so ImportAppState can hand data to them.
    /// _systemReady is raised only after the home app has opened, which keeps Update idle through
    /// the whole boot.
    /// </summary>
    private IEnumerator Start()
    {
        // When ads are supported, the ad layer is asked to cache one; _SwitchApp repeats this on
        // every switch.
        if (AdSettings.SupportsAd())
        {
            LordaRel.CxApi.Ads.CacheAd();
        }
        rootBootscreen.gameObject.SetActive(true);
        rootNotification.gameObject.SetActive(false);
        Debug.Log("OS START");
        _oc = FindObjectOfType<OrionCloud>();
        
        // Children without a SmartphoneApp are skipped. Dictionary.Add throws on a duplicate key,
        // so two apps whose appids differ only in case stop the boot here.
        for (int i = 0; i < rootApps.childCount; i++)
        {
            var cApp = rootApps.GetChild(i).GetComponent<SmartphoneApp>();
            if (cApp)
            {
                // Each app's UI starts hidden while its GameObject is activated, so the app's
                // scripts run without it being visible.
                cApp.rootUI.gameObject.SetActive(false);
                _appsIndex.Add(cApp.appid.ToLower(), cApp);
                _apps.Add(cApp);
                cApp.gameObject.SetActive(true);
            }
        }

        // InitApp runs only after every app is indexed, so a GetApp call made during it sees the
        // full set.
        foreach (var o in _apps)
        {
            o.InitApp(this);
        }
        
        _currentApp = homeApp;
        _currentApp.rootUI.gameObject.SetActive(true);
        rootAppBar.gameObject.SetActive(false);
        Debug.Log("OS APP INIT DONE");
        
        // init game flow
        yield return new WaitForEndOfFrame();
        // The game flow is looked up one frame after the apps are initialised; if the scene has
        // none, the boot carries on without it.
        var gameFlow = FindObjectOfType<GameFlowManager>();
        if (gameFlow)
        {
            gameFlow.Init();
        }
        
        // wait for data load and if already downloaded (not just started) download new data and update
        LoadStartupData();
        // LoadStartupData starts a sync at once unless an app blocks data processing, and the boot
        // waits here until the sync callback clears _snapshot. If the sync service never calls
        // back, this loop never ends.
        while (IsSyncing())
        {
            Debug.Log("OS WAIT SYNC");
            yield return new WaitForEndOfFrame();
        }
        
        // data up to date, show home
        Debug.Log("OS OPEN HOME");
        rootUnlock.gameObject.SetActive(true);
        PlaySound(launchSound);
        
        // the fake device unlock scene
        bool waitSlideToUnlock = true;
        // Once the slider leaves zero, a one-second allowance counts down, and pushing the slider
        // to 0.8 or more ends it at once. Each loop pass yields twice but subtracts only one
        // frame's deltaTime. Holding the slider at 0.5 at 60 fps therefore takes about 120 frames,
        // roughly two seconds. The allowance is not restored if the slider falls back to zero.
        float wait = 1f;
        while (waitSlideToUnlock)
        {
            if (unlockSlider.value > 0)
            {
                if (unlockSlider.value >= 0.8f)
                {
                    wait = 0;
                }

                wait -= Time.deltaTime;
                yield return new WaitForEndOfFrame();

                if (wait <= 0)
                {
                    waitSlideToUnlock = false;
                    PlaySound(unlockSound);
                }
            }
            yield return new WaitForEndOfFrame();
        }
        rootUnlock.gameObject.SetActive(false);
        rootBootscreen.gameObject.SetActive(false);
        // The home app's OnOpen gets an empty deeplink and must finish before _systemReady lets
        // Update run.
        yield return StartCoroutine(_currentApp.OnOpen(string.Empty));
        _systemReady = true;
        Debug.Log("OS READY");
        
        // local notifications
        yield return new WaitForSeconds(1);
        // Runs one second after the system becomes ready.
        InitLocalSystemNotifications();
    }

    public void PlaySound(AudioClip clip)
    {
        // The call fails if this GameObject has no AudioSource.
        GetComponent<AudioSource>().PlayOneShot(clip);
    }

    public bool IsSystemReady()
    {
        return _systemReady;
    }

    /// <summary>
    /// Pausing closes the usage session, hands the pending native notification its remaining time
    /// and forces a cache write without a server sync. Resuming clears scheduled native
    /// notifications and starts a new session.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (_currentApp)
            {
                OnAppSessionEnd(_currentApp.appid, true);
            }
            // A resume ad is planned only if no ad is showing at the moment of pausing and
            // AdSettings allows it.
            if (!LordaRel.CxApi.Ads.IsAdActive())
            {
                _resumeWithAd = AdSettings.SupportsResumeAd();
            }
            else
            {
                _resumeWithAd = false;
            }
            SetupLocalNativeNotifications();
            // cache app and/or sync data immediately before shutdown
            ProcessAppData(true, false);
        }
        else
        {
            ClearLocalNativeNotifications();
            if (_currentApp)
            {
                OnAppSessionStart(_currentApp.appid, true);
            }
            // The ad is not shown at once. The boot and unlock screens return with the slider
            // reset, and _WaitForSlideToUnlockForAd shows the ad after the player unlocks. While
            // the boot screen is up, IsInputBlocked holds back Escape.
            if (_resumeWithAd && LordaRel.CxApi.Ads.CanShowAd())
            {
                rootBootscreen.gameObject.SetActive(true);
                rootUnlock.gameObject.SetActive(true);
                unlockSlider.value = 0;
                StartCoroutine(_WaitForSlideToUnlockForAd());
            }
        }
    }

    /// <summary>
    /// Uses the same unlock rule as Start, but it ends by hiding both screens and showing an ad
    /// instead of opening an app.
    /// </summary>
    private IEnumerator _WaitForSlideToUnlockForAd()
    {
        // the fake device unlock scene
        bool waitSlideToUnlock = true;
        float wait = 1f;
        while (waitSlideToUnlock)
        {
            if (unlockSlider.value > 0)
            {
                if (unlockSlider.value >= 0.8f)
                {
                    wait = 0;
                }

                wait -= Time.deltaTime;
                yield return new WaitForEndOfFrame();

                if (wait <= 0)
                {
                    waitSlideToUnlock = false;
                    PlaySound(unlockSound);
                }
            }
            yield return new WaitForEndOfFrame();
        }
        rootUnlock.gameObject.SetActive(false);
        rootBootscreen.gameObject.SetActive(false);
        
        LordaRel.CxApi.Ads.ShowAd(true);
    }

    private void InitLocalSystemNotifications()
    {
        // This only raises the static flag, which stays true across scene loads.
        if (!initNotificationsDone)
        {
            initNotificationsDone = true;
        }
    }

    private void ClearLocalNativeNotifications()
    {
        // Called on resume to clear what SetupLocalNativeNotifications scheduled at pause.
        NotificationManager.CancelAll();
    }

    private void SetupLocalNativeNotifications()
    {
        // Hands the remaining countdown to the device. For example,
        // ScheduleNativeNotification(300, info) followed by a pause 120 seconds later sends it
        // with a 180-second delay. Nothing is sent once the countdown has run out, because
        // ProcessNativeNotifications clears _nativeNoti at that point.
        if (_nativeNoti != null && _waitNativeNoti > 0)
        {
            NotificationManager.Send(
                System.TimeSpan.FromSeconds(_waitNativeNoti),
                _nativeNoti.title,
                _nativeNoti.message,
                Color.red,
                _nativeNoti.icon
            );
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing advances until Start has finished the unlock and opened home, including the save
        // timers and the notification queue.
        if (!_systemReady)
        {
            return;
        }

        _appSessionTime += Time.unscaledDeltaTime;
        if (!IsInputBlocked() && Input.GetKeyDown(KeyCode.Escape))
        {
            AppGoBack();
        }
        // The bar is only hidden here; _SwitchApp is what shows it for apps other than home.
        if (_currentApp == homeApp)
        {
            rootAppBar.gameObject.SetActive(false);
        }
        // Back shows when the app handles back itself or there is an app to return to. These are
        // the two cases AppGoBack acts on, apart from home.
        buttonBack.gameObject.SetActive(_currentApp.BackButtonState() || _goBackApp);
        txtAppTitle.text = _currentApp.AppTitleState();
        txtClock.text = string.Format("{0:HH:mm}", System.DateTime.Now);
        // Every installed app gets OnUpdate each frame, not just the visible one.
        foreach (var o in _apps)
        {
            o.OnUpdate();
        }

        // Per-frame order: notifications, the native countdown, the timer ticks, then a normal
        // data pass that respects the cache timer and allows a sync.
        ProcessNotifications();
        ProcessNativeNotifications();
        UpdateAppDataTimers();
        ProcessAppData();
    }

    private void ProcessNativeNotifications()
    {
        // Counts down in unscaled time, so a slowed or paused timeScale does not delay it. Once it
        // expires the notification is dropped, so the device only receives it if the app pauses or
        // powers off first.
        if (_nativeNoti != null)
        {
            _waitNativeNoti -= Time.unscaledDeltaTime;
            if (_waitNativeNoti <= 0f)
            {
                _nativeNoti = null;
                _waitNativeNoti = 0f;
            }
        }
    }

    /// <summary>
    /// While the banner is visible, index 0 ages by scaled deltaTime and is removed when its time
    /// runs out; the next entry appears on a later frame.
    /// </summary>
    private void ProcessNotifications()
    {
        if (rootNotification.gameObject.activeSelf)
        {
            NOTIFICATION_DATA nd = _notificationQueue[0];
            // A same-app notification may have replaced the entry on screen: show its text.
            txtNotiText.text = nd.text;
            nd.displayTime -= Time.deltaTime;
            if (nd.displayTime <= 0)
            {
                _notificationQueue.RemoveAt(0);
                rootNotification.gameObject.SetActive(false);
            }
        }
        else
        {
            if (_notificationQueue.Count > 0)
            {
                // An entry whose appid matches no installed app is discarded without being shown.
                NOTIFICATION_DATA nd = _notificationQueue[0];
                SmartphoneApp app = GetApp(nd.appid);
                if (app)
                {
                    txtNotiText.text = nd.text;
                    imgNotiIcon.sprite = app.icon;
                    // SendNotification never sets activateClose, so it keeps its default of true.
                    buttonNotiClose.gameObject.SetActive(nd.activateClose);
                    // Goto is hidden when the notification belongs to the app already on screen.
                    buttonNotiGoto.gameObject.SetActive(nd.activateGoto && !IsCurrentApp(app.appid));
                    rootNotification.gameObject.SetActive(true);
                }
                else
                {
                    _notificationQueue.RemoveAt(0);
                }
            }
        }
    }

    public void OpenApp(string appid, System.Action<bool> done = null)
    {
        // Both overloads run the switch as a coroutine, and done receives false when the switch is
        // skipped.
        StartCoroutine(_SwitchApp(appid, null, done));
    }

    public void OpenApp(string appid, string deeplink, System.Action<bool> done = null)
    {
        StartCoroutine(_SwitchApp(appid, deeplink, done));
    }

    public bool IsInputBlocked()
    {
        // Input counts as blocked during a switch and while the boot, unlock or shutdown screen is
        // up.
        return _switchingApp || rootBootscreen.gameObject.activeSelf || rootShutdown.gameObject.activeSelf;
    }

    public bool IsSwitchingApp()
    {
        return _switchingApp;
    }

    public bool IsCurrentApp(string appid)
    {
        // The comparison is case-insensitive, and both appids must be non-null.
        return _currentApp.appid.ToLower() == appid.ToLower();
    }

    public SmartphoneApp GetCurrentApp()
    {
        return _currentApp;
    }

    public List<SmartphoneApp> GetInstalledApps()
    {
        // Returns the live list itself, so a caller's changes affect Update and the save pipeline.
        return _apps;
    }

    public SmartphoneApp GetApp(string appid)
    {
        // The key is lowercased to match how Start indexed the apps; an unknown id gives null.
        if (_appsIndex.ContainsKey(appid.ToLower()))
        {
            return _appsIndex[appid.ToLower()];
        }
        return null;
    }

    public void ReturnHome(System.Action<bool> done)
    {
        StartCoroutine(_SwitchApp(homeApp.appid, null, done));
    }

    public void ReturnHome()
    {
        StartCoroutine(_SwitchApp(homeApp.appid, null));
    }

    public bool IsHome()
    {
        // False during a switch, even while the home app is still current.
        return _currentApp == homeApp && !_switchingApp;
    }

    /// <summary>
    /// Back goes first to the app's own handling. Otherwise, home opens the settings app with the
    /// deeplink "exit", and any other app returns to _goBackApp; with neither, the press does
    /// nothing. Nothing happens while a switch is running.
    /// </summary>
    public void AppGoBack()
    {
        if (!IsSwitchingApp())
        {
            if (_currentApp.BackButtonState())
            {
                _currentApp.OnInput(AppInput.BACK);
            }
            else
            {
                if (_currentApp == homeApp)
                {
                    StartCoroutine(_SwitchApp("settings", "exit"));
                }
                else if (_goBackApp)
                {
                    StartCoroutine(_SwitchApp(_goBackApp.appid, null));
                }
            }
        }
    }

    /// <summary>
    /// Only the newest queued entry is checked, and a same-app entry there is replaced. For
    /// example, with queue [A, B], sending B again gives [A, B'] with a fresh time, while sending A
    /// gives [A, B, A]. The time is in scaled seconds.
    /// </summary>
    public void SendNotification(
        string appid, 
        string message, 
        bool activateApp = true, 
        float time = 10f)
    {
        if (_notificationQueue.Count > 0)
        {
            NOTIFICATION_DATA lastEntry = _notificationQueue[_notificationQueue.Count - 1];
            if (lastEntry.appid == appid)
            {
                _notificationQueue.RemoveAt(_notificationQueue.Count-1);
            }
        }
        NOTIFICATION_DATA nd = new NOTIFICATION_DATA();
        nd.appid = appid;
        nd.text = message;
        nd.activateGoto = activateApp;
        nd.displayTime = time;
        _notificationQueue.Add(nd);
    }

    public void GotoNotificationApp()
    {
        if (rootNotification.gameObject.activeSelf)
        {
            // The appid is captured before CloseNotification zeroes the entry. The app opens once
            // any running switch completes, and the entry is removed on the next Update.
            NOTIFICATION_DATA nd = _notificationQueue[0];
            WaitForAppSwitch(() => OpenApp(nd.appid));
            CloseNotification();
        }
    }

    public void CloseNotification()
    {
        if (rootNotification.gameObject.activeSelf)
        {
            // The entry is not removed here; zeroing its time lets ProcessNotifications remove it
            // and hide the banner on the next frame.
            _notificationQueue[0].displayTime = 0;
        }
    }

    public void WaitForAppSwitch(System.Action done)
    {
        // Runs done synchronously when no switch is active; otherwise it polls once per frame
        // until _switchingApp clears.
        if (!_switchingApp)
        {
            done();
        }
        else
        {
            StartCoroutine(_WaitSwitch(done));
        }
    }

    public void WaitSeconds(float seconds, System.Action done)
    {
        // A zero or negative delay calls done at once, before this method returns.
        if (seconds > 0)
        {
            StartCoroutine(_WaitSeconds(seconds, done));
        }
        else
        {
            done();
        }
    }

    /// <summary>
    /// Resets the session clock and reports a view of the app to analytics and the Kochava tracker.
    /// </summary>
    private void OnAppSessionStart(string appid, bool systemResume = false)
    {
        _appSessionTime = 0;
        LordaRel.CxApi.Analytics.TrackEvent("app_" + appid.ToLower() + "_start");
        Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.View) { name = appid });
    }

    /// <summary>
    /// Adds the session's whole seconds to the usage total. For example, 12.7 s in an app with 30
    /// stored gives 42, reported as event time 12 and user property "42".
    /// </summary>
    private void OnAppSessionEnd(string appid, bool systemPause = false)
    {
        if (_appsUsage.ContainsKey(appid.ToLower()))
        {
            _appsUsage[appid.ToLower()] += (long)_appSessionTime;
        }
        else
        {
            _appsUsage.Add(appid.ToLower(), (long)_appSessionTime);
        }

        LordaRel.CxApi.Analytics.TrackEvent("app_" + appid.ToLower() + "_end", new Dictionary<string, object>()
        {
            {"time", (long)_appSessionTime}
        });
        // set appusage to current
        LordaRel.CxApi.Analytics.TrackUserProperty("app_time_" + appid.ToLower(), _appsUsage[appid.ToLower()] + string.Empty);
    }

    private IEnumerator _WaitSwitch(System.Action done)
    {
        while (_switchingApp)
        {
            yield return new WaitForEndOfFrame();
        }
        done();
    }

    private IEnumerator _WaitSeconds(float seconds, System.Action done)
    {
        yield return new WaitForSeconds(seconds);
        done();
    }

    /// <summary>
    /// The switch is skipped with done(false) when another switch is running or the target is
    /// already current. The old app's session ends and OnClose runs before the zoom-out. The cache
    /// is flushed while neither app is shown. _currentApp changes only after the new app's OnOpen,
    /// so GetCurrentApp returns the old app throughout the transition.
    /// </summary>
    private IEnumerator _SwitchApp(string appId, string deeplink, System.Action<bool> done = null)
    {
        if (AdSettings.SupportsAd())
        {
            LordaRel.CxApi.Ads.CacheAd();
        }
        if (!_switchingApp && !IsCurrentApp(appId))
        {
            // A switch from home clears the return target; a switch from any other app makes that
            // app the back-button target.
            if (_currentApp != homeApp)
            {
                _goBackApp = _currentApp;
            }
            else
            {
                _goBackApp = null;
            }
            // An unknown appid falls through to done(false).
            _pendingApp = GetApp(appId);
            if (_pendingApp)
            {
                if (_currentApp)
                {
                    OnAppSessionEnd(_currentApp.appid);
                }
                _switchingApp = true;
                rootAppBar.gameObject.SetActive(false);
                yield return _currentApp.OnClose();
                wallpaper.gameObject.SetActive(true);
                yield return new WaitForEndOfFrame();
                yield return zoom_down_transform(_currentApp.rootUI);
                _currentApp.rootUI.gameObject.SetActive(false);
                // Forces a cache write of any dirty data between the two apps; a sync that is due
                // may also start here.
                ProcessAppData(true);
                _pendingApp.rootUI.gameObject.SetActive(true);
                yield return zoom_up_transform(_pendingApp.rootUI);
                yield return _pendingApp.OnOpen(deeplink);
                _currentApp = _pendingApp;
                OnAppSessionStart(_currentApp.appid);
                // The wallpaper shows during every transition, and afterwards only if the new app
                // does not disable it.
                wallpaper.gameObject.SetActive(!_currentApp.disableWallpaper);
                _pendingApp = null;
                _switchingApp = false;
                if (_currentApp != homeApp)
                {
                    rootAppBar.gameObject.SetActive(true);
                }
                // done(true) fires one frame after the switch flag clears.
                yield return new WaitForEndOfFrame();
                done?.Invoke(true);
                
                yield break;
            }
        }
        done?.Invoke(false);
    }

    /// <summary>
    /// Scales up over duration seconds from zero to the current scale, which zoom_down leaves
    /// at one. Mathf.Lerp clamps t, so the last frame lands exactly on full scale.
    /// </summary>
    protected IEnumerator zoom_up_transform(RectTransform r_trans, float duration = 0.2f)
    {
        if (r_trans)
        {
            Vector3 new_scale = r_trans.localScale;

            float elapsed = 0.0f;
            while(elapsed < duration)
            {
                elapsed += Time.deltaTime;

                r_trans.localScale = new Vector3(
                    Mathf.Lerp(0, new_scale.x, elapsed/duration),
                    Mathf.Lerp(0, new_scale.y, elapsed/duration),
                    Mathf.Lerp(0, new_scale.z, elapsed/duration));

                yield return null;
            }

            yield break;
        }
    }

    /// <summary>
    /// Shrinks from the current scale to zero, then hides the object and resets its scale to one,
    /// which zoom_up_transform uses as its target. A null transform ends at once.
    /// </summary>
    protected IEnumerator zoom_down_transform(RectTransform r_trans, float duration = 0.2f)
    {
        if (r_trans)
        {
            Vector3 new_scale = r_trans.localScale;

            float elapsed = 0.0f;
            while(elapsed < duration)
            {
                elapsed += Time.deltaTime;

                r_trans.localScale = new Vector3(
                    Mathf.Lerp(new_scale.x, 0, elapsed/duration),
                    Mathf.Lerp(new_scale.y, 0, elapsed/duration),
                    Mathf.Lerp(new_scale.z, 0, elapsed/duration));

                yield return null;
            }
            r_trans.gameObject.SetActive(false);
            r_trans.localScale = Vector3.one;

            yield break;
        }
    }

    public void ScheduleNativeNotification(int secondsFromNow, NATIVE_NOTIFICATION_INFO notification)
    {
        // Replaces any earlier pending native notification; the countdown runs from the next ready
        // frame.
        _waitNativeNoti = secondsFromNow;       
        _nativeNoti = notification;
    }

    /// ------------------------------------------------------
    /// ----------------- DATA SYNC + CACHE ------------------
    /// ------------------------------------------------------
    private const float TM_SYNC = 120f; // wait 2 mins before server sync check again
    private const float TM_CACHE = 30f; // wait 30 sec before caching to local first
    /// <summary>
    /// Seconds until another sync may start; 0 means ready.
    /// </summary>
    private float _sync_countdown = 0;
    private float _cache_countdown = 0;
    /// <summary>
    /// Set by NotifyDataChange and cleared only when a cache write happens.
    /// </summary>
    private bool _app_data_dirty = false;
    /// <summary>
    /// Set at startup and on every data change, and never reset here, so a sync starts whenever the
    /// countdown reaches zero.
    /// </summary>
    private bool _sync_pending = false;
    private ISyncService _syncService = null;
    /// <summary>
    /// The bundle being sent. It is non-null exactly while a sync is in flight, which is what
    /// IsSyncing reports.
    /// </summary>
    private SYNC_DATA_BUNDLE _snapshot = null;

    /// <summary>
    /// Tick down sync and cache timers
    /// </summary>
    private void UpdateAppDataTimers()
    {
        if (_sync_countdown > 0)
        {
            _sync_countdown -= Time.unscaledDeltaTime;
            if (_sync_countdown <= 0)
            {
                _sync_countdown = 0;
            }
        }
        if (_cache_countdown > 0)
        {
            _cache_countdown -= Time.unscaledDeltaTime;
            if (_cache_countdown <= 0)
            {
                _cache_countdown = 0;
            }
        }
    }
    
    /// <summary>
    /// Check app data cache/sync conditions
    /// </summary>
    /// <param name="ignoreCacheTimer">ignore the 30s wait</param>
    /// <param name="allowSync">allow performing a server sync</param>
    private void ProcessAppData(bool ignoreCacheTimer = false, bool allowSync = true)
    {
        if (!_data_processing_enabled)
        {
            return;
        }

        if (IsAppBlockingDataProcessing())
        {
            return;
        }
        
        // cache timer ready or forced
        if (_app_data_dirty)
        {
            if (_cache_countdown <= 0 || ignoreCacheTimer || (_snapshot == null && _sync_pending && _sync_countdown <= 0))
            {
                SYNC_DATA_BUNDLE bundle = ExportAppState();
                WriteCache(bundle);
                _app_data_dirty = false;
            }
        }
        
        // sync timer ready, sync pending, allow sync and not already syncing
        if (allowSync && _snapshot == null && _sync_pending && _sync_countdown <= 0)
        {
            // The sync sends what is in the local cache, not live state, and falls back to an
            // empty bundle when nothing is cached.
            _snapshot = ReadCache();
            if (_snapshot == null)
            {
                _snapshot = new SYNC_DATA_BUNDLE();
            }
            Sync(_snapshot,
                result =>
                {
                    // Every result clears _snapshot and restarts the two-minute wait. A commit
                    // hands each app its data and drops the reset flag. A server restore rewrites
                    // the cache and reloads the scene, and a version error loads version_error.
                    // Any other status simply retries after the wait.
                    if (result.status == SyncStatus.SyncCommit)
                    {
                        ProcessSyncCommit(result);
                        ClearRequiresClientSyncOverride();
                    }
                    else if (result.status == SyncStatus.SyncServerRestore)
                    {
                        ProcessServerRestore(result);
                    }
                    else if (result.status == SyncStatus.SyncVersionError)
                    {
                        // can't play - update required
                        SceneManager.LoadScene("version_error");
                    }
                    _snapshot = null;
                    _sync_countdown = SmartphoneOS.TM_SYNC;
                }, RequiresClientSyncOverride()
            );
        }
    }

    public void OnSlideUnlockEvent()
    {
    }

    private bool RequiresClientSyncOverride()
    {
        // True after ClearStorage(true); it is passed to the sync service as forceClientOverride
        // until a commit clears it.
        return ObscuredPrefs.GetBool(GetLocalStorageSlot() + "_RESET", false);
    }

    private void ClearRequiresClientSyncOverride()
    {
        if (ObscuredPrefs.HasKey(GetLocalStorageSlot() + "_RESET"))
        {
            ObscuredPrefs.DeleteKey(GetLocalStorageSlot() + "_RESET");
        }
        ObscuredPrefs.Save();
    }

    private bool IsSyncing()
    {
        return _snapshot != null;
    }

    private bool IsAppBlockingDataProcessing()
    {
        // A single blocking app is enough to halt caching, syncing and the progress of _PowerOff.
        foreach (var app in _apps)
        {
            if (app.BlockingDataSync())
            {
                return true;
            }
        }
        return false;
    }

    private void ProcessSyncCommit(SYNC_RESULT syncResult)
    {
        // dispatch a user data update to all live objects (apps)
        foreach (var prop in syncResult.bundle.appdata.Keys)
        {
            APP_SYNC_DATA appdata = syncResult.bundle.appdata[prop];
            SmartphoneApp app = GetApp(prop);
            if (app)
            {
                app.OnSyncComplete(appdata);
            }
        }
    }
    
    private void ProcessServerRestore(SYNC_RESULT syncResult)
    {
        // write the cache
        // shut down everything, reset, import
        WriteCache(syncResult.bundle);
        foreach (var app in _apps)
        {
            app.OnShutdown();
        }

        // reset the game flow
        GameFlowManager gameFlow = FindObjectOfType<GameFlowManager>();
        if (gameFlow)
        {
            gameFlow.OnShutdown();
        }
        SceneManager.LoadScene("orion_smartphone");
    }

    private void LoadStartupData()
    {
        // Usage counters and app state come from the cache when one exists. The sync is then
        // marked due with no wait, so the ProcessAppData call starts it at once unless an app
        // blocks it. No cache write happens here, because nothing is dirty yet.
        Debug.Log("LoadStartupData");
        // initial import
        SYNC_DATA_BUNDLE cache = ReadCache();
        if (cache != null)
        {
            // Only the startup read replaces the live usage counters with the cached ones.
            _appsUsage = cache.appUsage;
            ImportAppState(cache);
        }
        _sync_pending = true;
        _sync_countdown = 0;
        ProcessAppData(false);
    }

    public void NotifyDataChange(string appid)
    {
        Debug.Log("NotifyDataChange: " + appid);
        // Each call restarts the 30-second cache wait, so a steady stream of changes keeps
        // postponing the write until something forces it.
        _app_data_dirty = true;
        _cache_countdown = SmartphoneOS.TM_CACHE;
        _sync_pending = true;
    }

    private void Sync(SYNC_DATA_BUNDLE bundle, System.Action<SYNC_RESULT> completed, bool forceClientOverride)
    {
        // The completion logs the status before passing the result on; the service may call back
        // synchronously or later.
        ISyncService syncService = GetSyncServices();
        Debug.Log("DATA: Sync Start");
        syncService.Sync(bundle, (result) =>
        {
            // update cache after sync
            Debug.Log("DATA: Sync completed (" + result.status + ")");
            completed(result);
        }, forceClientOverride);
    }

    private ISyncService GetSyncServices()
    {
        // Created on first use and kept for this object's lifetime.
        if (_syncService == null)
        {
            _syncService = new EmptySyncService();
        }
        return _syncService;
    }

    /// <summary>
    /// Creates a large bundle for syncing
    /// </summary>
    /// <returns>userdata bundle</returns>
    private SYNC_DATA_BUNDLE ExportAppState()
    {
        // Builds the bundle from live state and leaves out apps whose export has empty jsonData.
        // Dictionary.Add throws if two apps export the same appid.
        Debug.Log("ExportAppState");
        SYNC_DATA_BUNDLE bundle = new SYNC_DATA_BUNDLE();
        GameFlowManager gameFlow = FindObjectOfType<GameFlowManager>();
        if (gameFlow)
        {
            bundle.gameFlowData.CopyFrom(gameFlow.Export());
        }

        foreach (var app in _apps)
        {
            APP_SYNC_DATA appData = new APP_SYNC_DATA();
            appData.CopyFrom(app.OnExportData());
            if (string.IsNullOrEmpty(appData.jsonData))
            {
                // nothing stored
            }
            else
            {
                bundle.appdata.Add(appData.appid, appData);
            }
        }

        return bundle;
    }

    private void ImportAppState(SYNC_DATA_BUNDLE bundle)
    {
        // Apps are matched by each entry's own appid, not its dictionary key, and unknown ones are
        // skipped. A null bundle does nothing.
        Debug.Log("ImportAppState");
        if (bundle != null)
        {
            GameFlowManager gameFlow = FindObjectOfType<GameFlowManager>();
            if (gameFlow)
            {
                gameFlow.Import(bundle.gameFlowData);
            }
            foreach (var s in bundle.appdata.Keys)
            {
                APP_SYNC_DATA data = bundle.appdata[s];
                SmartphoneApp app = GetApp(data.appid);
                if (app != null)
                {
                    app.OnImportData(data);
                }
            }
        }
    }

    private void WriteCache(SYNC_DATA_BUNDLE bundle)
    {
        // Stamps the bundle with the current Unix time in milliseconds and attaches the live usage
        // dictionary. It then stores the JSON under the slot key and the chapter under the _cc
        // key. Nothing is stored if serialization yields an empty string.
        bundle.timestamp = TimerUtil.GetCurrentUnixTimestampMillis();
        bundle.appUsage = _appsUsage;
        string jcache = bundle.ExportJson();
        if (!string.IsNullOrEmpty(jcache))
        {
            ObscuredPrefs.SetLong(GetLocalStorageSlot() + "_cc", bundle.gameFlowData.chapter);
            ObscuredPrefs.SetString(GetLocalStorageSlot(), jcache);
            ObscuredPrefs.Save();
            Debug.Log("CACHED =>");
            Debug.Log(jcache);
        }
    }
    
    private SYNC_DATA_BUNDLE ReadCache()
    {
        // Parsing also rewrites the stored chapter from the cached bundle, so ChapterProgress
        // agrees with it. Returns null when no cache string is stored.
        string jcache = ObscuredPrefs.GetString(GetLocalStorageSlot());
        if (!string.IsNullOrEmpty(jcache))
        {
            SYNC_DATA_BUNDLE bundle = new SYNC_DATA_BUNDLE();
            bundle.ImportJson(jcache);
            // caching chapter progress
            ObscuredPrefs.SetLong(GetLocalStorageSlot() + "_cc", bundle.gameFlowData.chapter);
            ObscuredPrefs.Save();
            Debug.Log("DATA: Cache read");
            return bundle;
        }
        return null;
    }
    
    public void PowerOff(string scene = null)
    {
        // The exit ad is requested at once, and the shutdown runs in _PowerOff. A null or empty
        // scene leads to main_menu.
        if (AdSettings.SupportsExitAd())
        {
            LordaRel.CxApi.Ads.ShowAd(true);
        }
        StartCoroutine(_PowerOff(scene));
    }
    
    private IEnumerator _PowerOff(string scene)
    {
        // The shutdown screen goes up first, which also blocks input. The coroutine then waits for
        // blocking apps, writes the cache if dirty and syncs if due with both timers zeroed, and
        // waits for the sync to end. Only then does it shut down the apps and game flow, schedule
        // the native notification and load the scene.
        if (string.IsNullOrEmpty(scene))
        {
            scene = "main_menu";
        }        
        rootShutdown.gameObject.SetActive(true);

        while (IsAppBlockingDataProcessing())
        {
            yield return new WaitForEndOfFrame();
        }

        // for exit, always cache + sync
        // all apps will pick up data
        _sync_countdown = 0;
        _cache_countdown = 0;
        ProcessAppData(true);
        yield return new WaitForEndOfFrame();

        // make sure app data syncing is completed
        while (IsSyncing())
        {
            yield return new WaitForEndOfFrame();
        }
        
        // call shutdown for all apps then shutdown game flow
        // !! this must happen after local syncing !!
        // they may change data in OnShutdown()
        foreach (var app in _apps)
        {
            app.OnShutdown();
        }

        // reset the game flow
        GameFlowManager gameFlow = FindObjectOfType<GameFlowManager>();
        if (gameFlow)
        {
            gameFlow.OnShutdown();
        }
        
        // for local notifications
        SetupLocalNativeNotifications();
        
        // return to main menu
        yield return new WaitForEndOfFrame();
        SceneManager.LoadSceneAsync(scene);
    }

    /// <summary>
    /// Checks local device cache for game progress
    /// </summary>
    /// <returns>Boolean</returns>
    public static bool HasSavedGame()
    {
        // Only checks that the slot key exists; ClearStorage removes it.
        return ObscuredPrefs.HasKey(GetLocalStorageSlot());
    }

    public static long ChapterProgress()
    {
        // Gives -1 when no chapter was stored or after ClearStorage.
        return ObscuredPrefs.GetLong(GetLocalStorageSlot() + "_cc", -1);
    }

    public static void ClearStorage(bool includeServerReset = true)
    {
        // Always resets the chapter to -1 and deletes the cached progress. With
        // includeServerReset, the reset flag is set so the next sync forces the client's data;
        // without it, any earlier flag is removed.
        ObscuredPrefs.SetLong(GetLocalStorageSlot() + "_cc", -1);
        // delete progress
        if (ObscuredPrefs.HasKey(GetLocalStorageSlot()))
        {
            ObscuredPrefs.DeleteKey(GetLocalStorageSlot());
        }

        if (includeServerReset)
        {
            // force client push on reset
            ObscuredPrefs.SetBool(GetLocalStorageSlot() + "_RESET", true);
        }
        else if (ObscuredPrefs.HasKey(GetLocalStorageSlot() + "_RESET"))
        {
            ObscuredPrefs.DeleteKey(GetLocalStorageSlot() + "_RESET");
        }

        ObscuredPrefs.Save();
    }

    public static string GetLocalStorageSlot()
    {
        // Base key for every stored value: the cache itself, plus the _cc and _RESET suffixes.
        return "_orion_local_cache";
    }

    // the user data envelope (cross-device)
    public class APP_SYNC_DATA
    {
        public string appid; // app includes all of its own data (separated by cross-device tokens)
        public long timestamp;
        public long version; // from each individual app
        public string jsonData; // jsonify the data export
        
        public void CopyFrom(APP_SYNC_DATA other)
        {
            // string.Copy throws on null, so the source needs a non-null appid and jsonData.
            appid = string.Copy(other.appid);
            timestamp = other.timestamp;
            version = other.version;
            jsonData = string.Copy(other.jsonData);
        }
    }
    
    public class GAMEFLOW_SYNC_DATA
    {
        public long timestamp;
        public long chapter;
        public int chapterProgress;
        public long node;
        public string jsonData;
        
        public void CopyFrom(GAMEFLOW_SYNC_DATA other)
        {
            // The source's jsonData must be non-null for the same reason.
            timestamp = other.timestamp;
            chapter = other.chapter;
            node = other.node;
            chapterProgress = other.chapterProgress;
            jsonData = string.Copy(other.jsonData);
        }
    }

    /// <summary>
    /// The unit that is cached and synced: game flow state, per-app data keyed by appid, and usage
    /// seconds.
    /// </summary>
    public class SYNC_DATA_BUNDLE : DataObject
    {
        public long timestamp;
        public int contentVersion; // when using provision bundles
        public GAMEFLOW_SYNC_DATA gameFlowData = new GAMEFLOW_SYNC_DATA();
        public Dictionary<string, APP_SYNC_DATA> appdata = new Dictionary<string, APP_SYNC_DATA>();
        public Dictionary<string, long> appUsage = new Dictionary<string, long>();
    }

    public class SYNC_RESULT
    {
        public SyncStatus status;
        public SYNC_DATA_BUNDLE bundle;        
    }
    
    private class EmptySyncService : ISyncService
    {
        public void Sync(SYNC_DATA_BUNDLE bundle, System.Action<SYNC_RESULT> completed, bool forceClientOverride)
        {
            // Delegates to an OrionCloud in the scene when one exists. Otherwise it reports an
            // immediate, synchronous commit of the same bundle, so the sync-wait loops end in the
            // same frame.
            OrionCloud oc = FindObjectOfType<OrionCloud>();
            if (oc)
            {
                oc.Sync(bundle, completed, forceClientOverride);
            }
            else
            {
                SYNC_RESULT syncResult = new SYNC_RESULT();
                syncResult.status = SyncStatus.SyncCommit;
                syncResult.bundle = bundle;
                completed(syncResult);
            }
        }
    }
    
    public enum SyncStatus
    {
        /// <summary>
        /// ProcessAppData acts on SyncCommit, SyncServerRestore and SyncVersionError. Any other
        /// value only ends the in-flight sync and waits for the next countdown.
        /// </summary>
        SyncPending,
        SyncCommit,
        SyncServerRestore = 10,
        SyncError = 100,
        SyncVersionError = 101
    }

    public class NATIVE_NOTIFICATION_INFO
    {
        public NotificationIcon icon;
        public string appid = string.Empty;
        public string title = string.Empty;
        public string message = string.Empty;
    }

    public interface ISyncService
    {
        /// <summary>
        /// Implementations must eventually call completed, because _snapshot stays set until then
        /// and both Start and _PowerOff wait on it.
        /// </summary>
        void Sync(SYNC_DATA_BUNDLE bundle, System.Action<SYNC_RESULT> completed, bool forceClientOverride);
    }
    
    private class NOTIFICATION_DATA
    {
        /// <summary>
        /// Created only by SendNotification; displayTime counts down while the entry is on screen.
        /// </summary>
        public string text;
        public string appid;
        public bool activateGoto = true;
        public bool activateClose = true;
        public float displayTime = 10;
    }
}
