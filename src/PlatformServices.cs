/*
 * Wraps Google Play Games sign-in and quitting the game. Initialise configures and activates the
 * plugin with saved games enabled, and it must run before Authenticate. The sign-in flags kept in
 * PlayerPrefs are cleared again when a watched session ends.
 */
using System;
using System.Collections;
using UnityEngine;
using MelriLor.Core;

public class PlatformServices : Singleton<PlatformServices>
{
    public Action<bool> OnAuthenticated;
    public Action OnQuittingGame;

    private const string GPGSRequestedSignInKey = "GPG_RequestedSignIn";
    private const string GPGSHasSignedInKey = "GPG_HasSignedIn";
    private const string GameCenterAuthenticateOnLaunchKey = "GameCenterAuthenticateOnLaunch";

    public void Initialise()
    {
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration clientConfig =
            new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(clientConfig);

        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    public void Authenticate(Action<bool> onAuthenticated)
    {
        Authenticate(false, onAuthenticated);
    }

    public void Authenticate(bool onLaunch, Action<bool> onAuthenticatedCallback)
    {
        // Read before being set to 1, so the very first call sees 0. The plugin's second argument
        // is true only for a launch call that follows an earlier sign-in request.
        bool isUserRequestedSignIn = PlayerPrefs.GetInt(GPGSRequestedSignInKey, 0) == 1;
        PlayerPrefs.SetInt(GPGSRequestedSignInKey, 1);

        GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((bool success) =>
        {
            if (success)
            {
                PlayerPrefs.SetInt(GPGSHasSignedInKey, 1);

                // continuously check if the user signed out through the google plugin.
                if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
                    StartCoroutine(CheckForSignOut());
            }

            FireOnAuthenticatedCallbacks(onAuthenticatedCallback, success);
        },
        isUserRequestedSignIn && onLaunch);
    }

    private void FireOnAuthenticatedCallbacks(Action<bool> onAuthenticatedCallback, bool success)
    {
        if (onAuthenticatedCallback != null)
            onAuthenticatedCallback(success);

        if (OnAuthenticated != null)
            OnAuthenticated(success);
    }

    IEnumerator CheckForSignOut()
    {
        // Waits until the plugin reports signed out, then clears both flags so the next launch
        // call passes false again.
        yield return new WaitWhile(() => GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());

        PlayerPrefs.SetInt(GPGSRequestedSignInKey, 0);
        PlayerPrefs.SetInt(GPGSHasSignedInKey, 0);
    }

    public void QuitGame()
    {
        StartCoroutine(QuitGameCoroutine());
    }

    IEnumerator QuitGameCoroutine()
    {
        if (OnQuittingGame != null)
        {
            OnQuittingGame();

            // Quitting waits until a listener sets OnQuittingGame to null, so subscribers must
            // clear it when their work is done or the app never quits.
            yield return new WaitUntil(() => OnQuittingGame == null);
        }

        UnityEngine.Application.Quit();
    }
}
