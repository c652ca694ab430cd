/*
 * Loads a scene in steps: an optional delay, a fade, and an async load with activation held for
 * 0.3 seconds. It then waits until OnSceneLoaded sets its flag, unloads unused assets, waits one
 * more second and runs the stored callback. The coroutine only continues past the load if
 * OnSceneLoaded is invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lucidsight.ColyseusSDK.messages;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoadingManager : MonoBehaviour
{
    public static Action PostSceneLoadAction { get; private set; }


    private bool sceneIsLoaded;
    private bool _useBlackout;
    private float _extraDelay;
    private AsyncOperation _operation;


    public void LoadScene(string sceneName, Action action = null, bool useBlackout = true, float extraDelay = 0f)
    {
        _extraDelay = extraDelay;
        sceneIsLoaded = false;
        _useBlackout = useBlackout;
        // Static and overwritten on each call, so a second LoadScene before completion replaces
        // the pending callback.
        PostSceneLoadAction = action;
        StartCoroutine(Waiting(sceneName));
    }

    private IEnumerator Waiting(string sceneName)
    {
        yield return new WaitForSeconds(_extraDelay);

        Fader.Instance.FadeOutView(false, 0.25f, _useBlackout);
        _operation = SceneManager.LoadSceneAsync(sceneName);
        _operation.allowSceneActivation = false;

        yield return new WaitForSeconds(0.3f);

        _operation.allowSceneActivation = true;
        // Blocks until OnSceneLoaded runs. If it never runs, OnDone is never reached.
        yield return new WaitWhile(() => sceneIsLoaded == false);

        Resources.UnloadUnusedAssets();
        yield return new WaitForSeconds(1f);

        OnDone();
    }

    public string ActiveScene()
    {
        return SceneManager.GetActiveScene().name;
    }

    public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        sceneIsLoaded = true;
    }

    private void OnDone()
    {
        PostSceneLoadAction?.Invoke();
    }
}
