/*
 * Runs a sequence of chapter state machines found under rootChapters. It starts one chapter's FSM
 * graph, counts a section each time the node it tracks stops running, and moves to the next
 * chapter when the graph finishes successfully. Export and Import turn the current chapter,
 * running node tag, progress, next chapter, blackboards and a wall-clock flow wait into a sync
 * record for SmartphoneOS. Init has to fill _chapters and retag nodes before Start can pick
 * chapter 0. The flow wait is stored as a start timestamp plus a duration, so the remaining time
 * is recomputed every frame rather than counted down.
 */
using System.Collections;
using System.Collections.Generic;
using LordaRel;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;

public class GameFlowManager : MonoBehaviour {

    /// <summary>
    /// Persisted state, exported as JSON inside the sync record. flowWaitStart is a Unix time in
    /// milliseconds and flowWait a duration in seconds; ClearFlowWait sets flowWait to -1, meaning
    /// no wait.
    /// </summary>
    private class PROGRESS_DATA : DataObject
    {
        public string chapterId;
        public int chapterProgress;
        /// <summary>
        /// Numeric tag of the running node. It is 0 when no node runs or the tag isn't numeric, and
        /// -1 once the whole flow is complete.
        /// </summary>
        public long node;

        public long flowWaitStart = 0;
        public int flowWait;

        public string nextChapter;

        public string jsonGlobalVariables;
        public string jsonChapterVariables;
    }

    public Transform rootChapters;
    public Transform rootActors;

    public Blackboard globalVariables;

    private SmartphoneOS os;

    /// <summary>
    /// Children of rootChapters in sibling order, so an index here matches the sibling index
    /// GetNextChapter returns.
    /// </summary>
    private List<GameObject> _chapters = new List<GameObject>();

    // the chapters FSM
    private FSMOwner _chapter;
    // blackboard of the chapter
    private Blackboard _chapterVariables;
    // current node is being executed
    private Node _currentNode;

    /// <summary>
    /// _flowComplete is set once no chapter follows the finished one. _chapterRunning copies
    /// graph.isRunning one frame after a start and gates section counting.
    /// </summary>
    private bool _flowComplete;
    private bool _chapterRunning;

    /// <summary>
    /// Sections finished in the current chapter; SetCurrentChapter resets it to 0.
    /// </summary>
    private int _chapterProgress;

    /// <summary>
    /// Remaining wait in seconds. A negative value means no wait is active and 0 means the wait has
    /// expired; callers test for &lt; 0 to decide whether to start a new wait.
    /// </summary>
    private float _flowWait = -1;

    /// <summary>
    /// Records whether GraphOnOnFinish is subscribed, so it is only removed after it was added.
    /// </summary>
    private bool _graphFinishRegistration = false;

    /// <summary>
    /// Reused for every Export, so each caller gets back the same instance.
    /// </summary>
    private SmartphoneOS.GAMEFLOW_SYNC_DATA _state = new SmartphoneOS.GAMEFLOW_SYNC_DATA();
    private PROGRESS_DATA _data = new PROGRESS_DATA();

    void Awake()
    {
        os = FindObjectOfType<SmartphoneOS>();
    }

    public void Init()
    {
        for (int i = 0; i < rootChapters.childCount; i++) {
            _chapters.Add(rootChapters.GetChild(i).gameObject);
            InitChapter(rootChapters.GetChild(i).gameObject);
        }
    }

    float GetTimeModifier()
    {
        float timeScale = 1f;
        // The global scale defaults to "1.0", and an unparsable value falls back to 1; for example
        // "0.5" halves every later wait.
        string timeScaleValue = CxApi.Settings.GetVariable("app_timescale", "1.0");

        if(!string.IsNullOrEmpty(timeScaleValue)) {
            if(!float.TryParse(timeScaleValue, out timeScale)) {
                timeScale = 1f;
            }
        }

        // A non-empty per-chapter setting keyed by sibling index replaces the global value. For
        // example, "app_timescale_2" applies to the third chapter.
        if (_chapter != null) {
            int iChapterNum = _chapter.transform.GetSiblingIndex();
            timeScaleValue = CxApi.Settings.GetVariable("app_timescale_" + iChapterNum, "");
            if(!string.IsNullOrEmpty(timeScaleValue)) {
                if(!float.TryParse(timeScaleValue, out timeScale)) {
                    timeScale = 1f;
                }
            }
        }

        Debug.Log("TMOD=" + timeScale);
        return timeScale;
    }

    IEnumerator Start()
    {
        // Nothing starts until the OS is ready. If a chapter was already selected by then, for
        // example by Import, chapter 0 is not forced.
        while (!os.IsSystemReady()) {
            yield return new WaitForEndOfFrame();
        }

        if (!_chapter) {
            SetCurrentChapter(0);
        }

        // A completed flow is not restarted.
        if (_chapter && !_flowComplete) {
            _chapter.StartBehaviour();
            // _SetRunning waits until the end of the frame before reading isRunning, so the graph
            // has had a frame to start.
            yield return _SetRunning();
        }
    }

    public void OnShutdown()
    {
        if (_graphFinishRegistration && _chapter) {
            _chapter.graph.onFinish -= GraphOnOnFinish;
            _graphFinishRegistration = false;
        }
    }

    void Update()
    {
        UpdateCurrentNode();
        UpdateFlowWait();
    }

    void UpdateFlowWait()
    {
        if (_flowWait > 0) {
            // Elapsed seconds since flowWaitStart are subtracted from the stored duration, with a
            // floor of 0. For example, flowWait 60 started 45,000 ms ago leaves 15. Values of -1
            // (none) or 0 (expired) are left as they are.
            float elapsed = (TimerUtil.GetCurrentUnixTimestampMillis() - _data.flowWaitStart) / 1000.0f;
            float expected = _data.flowWait;
            _flowWait = expected - elapsed;
            if (_flowWait < 0) {
                _flowWait = 0;
            }
        }
    }

    /// <summary>
    /// When the tracked node stops running, progress rises once and the last running node found
    /// is tracked. If none runs yet, the check repeats next frame.
    /// </summary>
    void UpdateCurrentNode()
    {
        if (_currentNode != null) {
            // _chapterRunning keeps sections from being counted before _SetRunning has run and
            // while a chapter switch is under way.
            if (_chapterRunning && _currentNode.status != Status.Running) {

                Node finishedNode = _currentNode;
                foreach (Node node in _chapter.graph.allNodes) {
                    if(node.status == Status.Running) {
                        _currentNode = node;
                    }
                }
                if (_currentNode != finishedNode) {
                    OnSectionComplete(finishedNode);
                }
            }
        }
    }

    /// <summary>
    /// Fills _data from live state and serializes both blackboards. It then copies the chapter
    /// index, node and progress into _state and wraps _data's JSON in it.
    /// </summary>
    public SmartphoneOS.GAMEFLOW_SYNC_DATA Export()
    {
        _data.chapterId = GetCurrentChapterId();
        _data.node = GetCurrentChapterNode();
        _data.chapterProgress = GetCurrentChapterProgress();
        _data.nextChapter = GetNextChapterId();

        // A missing blackboard is stored as an empty string, which Import skips.
        if (_chapterVariables) {
            _data.jsonChapterVariables = BlackboardUtil.SerializeBB(_chapterVariables);
        } else {
            _data.jsonChapterVariables = string.Empty;
        }

        if (globalVariables) {
            _data.jsonGlobalVariables = BlackboardUtil.SerializeBB(globalVariables);
        } else {
            _data.jsonGlobalVariables = string.Empty;
        }

        _state.timestamp = TimerUtil.GetCurrentUnixTimestampMillis();

        _state.chapter = GetCurrentChapterNumber();
        _state.node = _data.node;
        _state.chapterProgress = _data.chapterProgress;
        _state.jsonData = _data.ExportJson();

        return _state;
    }

    public void Import(SmartphoneOS.GAMEFLOW_SYNC_DATA data)
    {
        // The chapter is set before progress and variables are restored, because SetCurrentChapter
        // resets progress and rebinds the chapter blackboard.
        _data.ImportJson(data.jsonData);

        string chapter = _data.chapterId;
        SetCurrentChapter(chapter);
        // GetChapterById returns null for an unknown or empty id, and OverrideNextChapter ignores
        // null, so the chapter keeps its own successor.
        OverrideNextChapter(GetChapterById(_data.nextChapter));

        // The node is found by the tag InitChapter gave it and made the prime node, so the graph
        // resumes there when Start calls StartBehaviour.
        if(_chapter && _data.node > 0) {
            Node startNode = _chapter.graph.GetNodeWithTag<Node>("" + _data.node);
            _chapter.graph.primeNode = startNode;
            _currentNode = startNode;
        }

        _chapterProgress = _data.chapterProgress;

        if (!string.IsNullOrEmpty(_data.jsonChapterVariables) && _chapterVariables) {
            BlackboardUtil.DeSerializeBB(_chapterVariables, _data.jsonChapterVariables);
        }

        if (!string.IsNullOrEmpty(_data.jsonGlobalVariables) && globalVariables) {
            BlackboardUtil.DeSerializeBB(globalVariables, _data.jsonGlobalVariables);
        }


        // _flowWait takes the full duration here. On the next frame UpdateFlowWait subtracts the
        // time since the original flowWaitStart, so time spent away still counts. For example, 60
        // s saved with 50 s since the start leaves 10.
        if(_data.flowWait > 0 && _data.flowWaitStart > 0) {
            _flowWait = _data.flowWait;
        } else {
            ClearFlowWait();
        }

        // A saved node of -1 means the flow had ended. Replaying completion on the saved chapter
        // either advances it or sets _flowComplete again.
        if(_chapter && _data.node == -1) {
            OnChapterComplete(_chapter.gameObject);
        }
    }

    /// <summary>
    /// Sets each node's tag to the text of its ID; GetCurrentChapterNode and Import use that tag to
    /// map saved numbers to nodes.
    /// </summary>
    void InitChapter(GameObject chapter)
    {
        FSMOwner fsm = chapter.GetComponent<FSMOwner>();
        if (fsm) {
            foreach (Node node in fsm.graph.allNodes) {
                node.tag = "" + node.ID;
            }
        }
    }

    /// <summary>
    /// An index at or beyond the chapter count is ignored.
    /// </summary>
    void SetCurrentChapter(int chapter)
    {
        if(chapter < _chapters.Count) {
            SetCurrentChapter(_chapters[chapter]);
        }
    }

    /// <summary>
    /// Switches to the first chapter with a matching name; with no match the current chapter stays.
    /// </summary>
    void SetCurrentChapter(string chapter)
    {
        for (int i = 0; i < _chapters.Count; i++) {

            if (_chapters[i].name == chapter) {
                SetCurrentChapter(_chapters[i]);
                return;
            }
        }
    }

    void SetCurrentChapter(GameObject chapter)
    {
        // Unsubscribes from the old graph before state is cleared, so a finished old graph cannot
        // advance the new chapter.
        if (_graphFinishRegistration && _chapter) {
            _chapter.graph.onFinish -= GraphOnOnFinish;
            _graphFinishRegistration = false;
        }

        _chapter = null;
        _chapterVariables = null;
        _currentNode = null;
        _chapterProgress = 0;

        _chapter = chapter.GetComponent<FSMOwner>();
        GameFlowChapter gfChapter = _chapter.GetComponent<GameFlowChapter>();
        // A GameFlowChapter supplies the blackboard and the analytics tag; otherwise a Blackboard
        // on the chapter object itself is used.
        if (gfChapter) {
            _chapterVariables = gfChapter.blackboard;
            CxApi.Analytics.TrackEvent("chapter_" + gfChapter.trackingTag);
            CxApi.Analytics.TrackUserProperty("current_chapter", gfChapter.trackingTag);
        } else {
            _chapterVariables = chapter.GetComponent<Blackboard>();
        }

        if (_chapter) {
            _graphFinishRegistration = true;
            _chapter.graph.onFinish += GraphOnOnFinish;
            // Tracking starts at the prime node, which Import may have replaced with the saved
            // node.
            _currentNode = _chapter.graph.primeNode;
        }
    }

    /// <summary>
    /// Only a successful finish advances; on failure the current chapter stays.
    /// </summary>
    void GraphOnOnFinish(bool succeeded)
    {
        _graphFinishRegistration = false;
        if (_chapter && succeeded) {

            OnChapterComplete(_chapter.gameObject);
            os.NotifyDataChange(null);
        }
    }

    /// <summary>
    /// Defaults to the next sibling, and an explicit nextChapter overrides it. For example, a
    /// chapter at sibling 2 leads to 3, unless its nextChapter points at sibling 0.
    /// </summary>
    int GetNextChapter(GameObject currentChapter)
    {
        int iNext = currentChapter.transform.GetSiblingIndex() + 1;
        GameFlowChapter gfChapter = currentChapter.GetComponent<GameFlowChapter>();
        if (gfChapter) {
            GameFlowChapter nextChapter = gfChapter.nextChapter;
            if (nextChapter) {
                iNext = nextChapter.transform.GetSiblingIndex();
            }
        }
        return iNext;
    }

    /// <summary>
    /// Writes the target into the current chapter's GameFlowChapter, where GetNextChapterId reads
    /// it for Export. Both objects need that component.
    /// </summary>
    public void OverrideNextChapter(GameObject nextChapter)
    {
        if (_chapter && nextChapter) {
            GameFlowChapter gfChapter = _chapter.GetComponent<GameFlowChapter>();
            if (gfChapter) {
                GameFlowChapter next = nextChapter.GetComponent<GameFlowChapter>();
                if (next) {
                    gfChapter.nextChapter = next;
                }
            }
        }
    }

    float GetGameFlowTimeModifier()
    {
        return GetTimeModifier();
    }


    void OnChapterComplete(GameObject chapter)
    {
        Debug.Log("Chapter Completed (" + chapter.name + ")");
        // Cleared first so UpdateCurrentNode does not count sections during the switch.
        _chapterRunning = false;

        int iNext = GetNextChapter(chapter);

        // An index past the last chapter ends the whole flow instead of starting a chapter.
        if (iNext < _chapters.Count) {
            SetCurrentChapter(_chapters[iNext]);
            if (_chapter) {
                _chapter.StartBehaviour();
                StartCoroutine(_SetRunning());
            }
        } else {
            _flowComplete = true;
            OnGameFlowComplete();
        }

        // End-of-chapter analytics refer to the chapter that finished, not the one just started.
        GameFlowChapter gfChapter = chapter.GetComponent<GameFlowChapter>();
        if (gfChapter) {
            CxApi.Analytics.TrackEvent("chapter_" + gfChapter.trackingTag + "_end");
        }

        CxApi.Analytics.TrackEvent("chapter_complete");
        Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.LevelComplete) { name = chapter.name });
    }

    IEnumerator _SetRunning()
    {
        yield return new WaitForEndOfFrame();
        _chapterRunning = _chapter.graph.isRunning;
    }

    void OnGameFlowComplete()
    {
        Debug.Log("Game Flow Completed");
        CxApi.Analytics.TrackUserProperty("current_chapter", "<THEEND>");

        os.SendNotification( "home", "You have completed the last chapter. Stay tuned for more.", false, 30);
    }

    void OnSectionComplete(Node finishedNode)
    {
        Debug.Log("Section Completed (" + finishedNode.tag + ")");

        _chapterProgress++;
        os.NotifyDataChange(null);
    }

    string GetCurrentChapterId()
    {
        if (_chapter) {
            return _chapter.gameObject.name;
        }
        return null;
    }

    string GetNextChapterId()
    {
        if (_chapter) {
            GameFlowChapter chapter = _chapter.GetComponent<GameFlowChapter>();
            if (chapter && chapter.nextChapter) {
                return chapter.nextChapter.gameObject.name;
            }
        }
        return string.Empty;
    }

    GameObject GetChapterById(string id)
    {
        for (int i = 0; i < rootChapters.childCount; i++) {
            if (rootChapters.GetChild(i).gameObject.name == id) {
                return rootChapters.GetChild(i).gameObject;
            }
        }
        return null;
    }

    int GetCurrentChapterNumber()
    {
        if (_chapter) {
            return _chapter.transform.GetSiblingIndex();
        }
        return -1;
    }

    int GetCurrentChapterProgress()
    {
        return _chapterProgress;
    }

    /// <summary>
    /// Reports the first running node in allNodes, while UpdateCurrentNode keeps the last one.
    /// </summary>
    long GetCurrentChapterNode()
    {
        if (_flowComplete) {
            return -1;
        }

        if (_chapter) {
            foreach (Node node in _chapter.graph.allNodes) {
                if (node.status == Status.Running) {

                    long iId = 0;
                    if (long.TryParse(node.tag, out iId)) {
                        return iId;
                    }
                    return 0;
                }
            }
        }
        return 0;
    }


    /// <summary>
    /// Positive seconds are scaled by the time modifier and truncated, with a minimum of 1. For
    /// example, 30 × 0.02 = 0.6 truncates to 0 and becomes 1. Zero or negative values are stored
    /// unscaled.
    /// </summary>
    public void ActivateFlowWait(int seconds, string appidNotification = null) {

        if(seconds > 0) {
            seconds = (int)(seconds * GetGameFlowTimeModifier());
            if(seconds <= 0) {
                seconds = 1;
            }
        }

        _data.flowWaitStart = TimerUtil.GetCurrentUnixTimestampMillis();
        _data.flowWait = seconds;
        _flowWait = seconds;

        // A native notification is scheduled for the scaled duration only when the app exists and
        // provides a message.
        if(!string.IsNullOrEmpty(appidNotification)) {
            SmartphoneApp app = os.GetApp(appidNotification);
            if (app) {
                SmartphoneOS.NATIVE_NOTIFICATION_INFO notif = app.NativeNotificationInfo();
                if (notif != null && !string.IsNullOrEmpty(notif.message)) {
                    os.ScheduleNativeNotification(seconds, notif);
                }
            }
        }

        os.NotifyDataChange(null);
    }

    /// <summary>
    /// Calls done at once when the remaining wait is 0 or below, which includes no active wait.
    /// Otherwise a coroutine on this manager polls at each frame end.
    /// </summary>
    public void WaitFlowWait(System.Action done)
    {
        if(GetRemainingFlowWait() <= 0) {
            done();
            return;
        }

        StartCoroutine(_WaitForFlowWait(done));
    }

    IEnumerator _WaitForFlowWait(System.Action done)
    {
        while(GetRemainingFlowWait() > 0) {
            yield return new WaitForEndOfFrame();
        }

        done();
    }

    public float GetRemainingFlowWait() {
        return _flowWait;
    }

    /// <summary>
    /// Returns to the no-wait state, so the next ActivateFlowWait caller that tests for &lt; 0 can
    /// start a fresh wait.
    /// </summary>
    public void ClearFlowWait() {
        _data.flowWaitStart = 0;
        _data.flowWait = -1;
        _flowWait = -1;
    }
}
