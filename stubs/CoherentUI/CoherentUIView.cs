// Part of the stand-in for Coherent UI Mobile (the HTML UI renderer): the view component. It renders
// nothing. It loads its Page when it starts and any page it is asked to load a frame later, and then
// says so as a view does: FinishLoad (or FailLoad for a file that isn't there), then ReadyForBindings.
// While its page is ready for bindings, it hands the page's calls (PageHost) to what the app bound.
// A disabled view is hidden, not gone: its page still loads and calls the app (a coroutine goes on).
using System;
using System.Collections;
using System.IO;
using Coherent.UI.Mobile;
using UnityEngine;

public class CoherentUIView : MonoBehaviour
{
    [SerializeField]
    private string m_Page = "coui://uiresources/index.html";
    [SerializeField]
    private bool m_UseCameraDimensions = true;
    [SerializeField]
    private int m_Width = 1024;
    [SerializeField]
    private int m_Height = 512;

    private string pendingPage;
    private int frameId;

    public string Page
    {
        get { return m_Page; }
        set { m_Page = value; }
    }

    public bool UseCameraDimensions
    {
        get { return m_UseCameraDimensions; }
        set { m_UseCameraDimensions = value; }
    }

    public int Width
    {
        get { return m_Width; }
        set { m_Width = value; }
    }

    public int Height
    {
        get { return m_Height; }
        set { m_Height = value; }
    }

    public UnityViewListener Listener { get; private set; }

    // Null until the view is created, when the component starts.
    public View View { get; private set; }

    public bool IsReadyForBindings { get; private set; }

    // Instantiate copies every field of an engine stand-in's component: a copy starts as a new view.
    void Awake()
    {
        Listener = new UnityViewListener();
        View = null;
        IsReadyForBindings = false;
        pendingPage = null;
    }

    void Start()
    {
        View = new View(this);
        Listener.RaiseViewCreated(View);
        PageHost.StartReadingStandardInput();
        Load(m_Page);
        StartCoroutine(RunPage());
    }

    private IEnumerator RunPage()
    {
        while (true)
        {
            if (pendingPage != null)
            {
                FinishPendingLoad();
            }
            else if (IsReadyForBindings)
            {
                string line;
                while (IsReadyForBindings && pendingPage == null && PageHost.TryTakeCall(out line))
                {
                    View.ReceiveCall(line);
                }
            }
            yield return null;
        }
    }

    internal void Load(string path)
    {
        if (IsReadyForBindings)
        {
            IsReadyForBindings = false;
            View.ReleaseBindings();
            Listener.RaiseBindingsReleased(frameId, m_Page, true);
        }
        m_Page = path;
        pendingPage = path ?? string.Empty;
    }

    private void FinishPendingLoad()
    {
        string path = pendingPage;
        pendingPage = null;
        frameId++;
        Uri uri;
        if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsFile && !File.Exists(uri.LocalPath))
        {
            Listener.RaiseFailLoad(frameId, path, true, "File not found: " + uri.LocalPath);
            return;
        }
        Listener.RaiseFinishLoad(frameId, path, true, 200, new HTTPHeader[0]);
        if (pendingPage != null)
        {
            return;
        }
        IsReadyForBindings = true;
        Listener.RaiseReadyForBindings(frameId, path, true);
    }
}
