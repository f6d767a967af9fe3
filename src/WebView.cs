using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A web page shown over the game. Load fetches the page and reports through WebViewLoaded; the
/// page is only on screen between Show and Hide. The view's messages arrive at a GameObject with
/// the name given at construction: "OnWebViewClosed" is the player closing the page.
/// </summary>
public class WebView
{
    public event Action<bool> WebViewLoaded;
    public event Action WebViewClosed;

    private readonly MessageReceiver m_receiver;

    public WebView(string name)
    {
        GameObject receiverObject = new GameObject(name);
        UnityEngine.Object.DontDestroyOnLoad(receiverObject);
        m_receiver = receiverObject.AddComponent<MessageReceiver>();
        m_receiver.View = this;
    }

    public bool IsShown { get; private set; }

    public void Load(Uri uri)
    {
        m_receiver.StartCoroutine(LoadRoutine(uri));
    }

    public void Show()
    {
        IsShown = true;
    }

    public void Hide()
    {
        IsShown = false;
    }

    private IEnumerator LoadRoutine(Uri uri)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(uri.AbsoluteUri))
        {
            yield return request.SendWebRequest();

            bool success = !request.isNetworkError && !request.isHttpError;
            if (WebViewLoaded != null)
            {
                WebViewLoaded(success);
            }
        }
    }

    private void OnClosed()
    {
        Hide();

        if (WebViewClosed != null)
        {
            WebViewClosed();
        }
    }

    private sealed class MessageReceiver : MonoBehaviour
    {
        public WebView View { get; set; }

        private void OnWebViewClosed()
        {
            View.OnClosed();
        }
    }
}
