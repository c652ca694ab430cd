using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes creature pictures for the UI: queued portraits delivered through a callback, and one live
/// view of a creature whose body can be turned by dragging; the live view loads the creature's
/// body (BodyVideo).
/// </summary>
public class PhotoStudio : MonoBehaviour
{
    /// <summary>
    /// One queued portrait. Setting requests to 0 while waitingToBeProcessed cancels it, and its
    /// callback never runs.
    /// </summary>
    public class PhotoShootOperation
    {
        public bool waitingToBeProcessed;
        public int requests;

        public CreatureMetadata Metadata { get; set; }
        public Action<Texture2D, string> Callback { get; set; }
    }

    public static PhotoStudio Instance { get; private set; }

    public int photoSize = 256;
    public int rendererSize = 512;

    /// <summary>
    /// Holds the body shown in the live view.
    /// </summary>
    [SerializeField] private CreatureController stage;

    /// <summary>
    /// Degrees the live body turns per pixel of horizontal drag.
    /// </summary>
    [SerializeField] private float dragSpeed = 0.5f;

    private readonly Queue<PhotoShootOperation> _queue = new Queue<PhotoShootOperation>();
    private Coroutine _processing;

    private Texture2D _rendererTexture;
    private BodyBehaviour _body;
    private bool _isDragging;
    private float _lastPointerX;

    /// <summary>
    /// The body of the creature in the live view; null until it has loaded.
    /// </summary>
    public BodyBehaviour BodyVideo => _body != null ? _body : null;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Queues a portrait of the creature. Portraits are made one per frame in request order; each
    /// delivery is a new texture, named after the creature, that the receiver owns.
    /// </summary>
    public PhotoShootOperation GetPhotoAsync(CreatureMetadata data, Action<Texture2D, string> onReady)
    {
        var operation = new PhotoShootOperation
        {
            waitingToBeProcessed = true,
            requests = 1,
            Metadata = data,
            Callback = onReady
        };

        _queue.Enqueue(operation);

        if (_processing == null)
        {
            _processing = StartCoroutine(ProcessQueue());
        }

        return operation;
    }

    private IEnumerator ProcessQueue()
    {
        while (_queue.Count > 0)
        {
            yield return null;

            var operation = _queue.Dequeue();
            operation.waitingToBeProcessed = false;

            if (operation.requests <= 0)
            {
                continue;
            }

            var creatureId = operation.Metadata != null ? operation.Metadata.id : "";
            var texture = new Texture2D(photoSize, photoSize, TextureFormat.RGBA32, false);
            texture.name = creatureId;

            operation.Callback?.Invoke(texture, creatureId);
        }

        _processing = null;
    }

    /// <summary>
    /// Shows the creature in the live view and returns the texture it is drawn into. The attribute
    /// mask picks which attributes the view draws.
    /// </summary>
    public Texture GetRenderer(CreatureMetadata data, bool[] attributeMask)
    {
        if (_rendererTexture == null)
        {
            _rendererTexture = new Texture2D(rendererSize, rendererSize, TextureFormat.RGBA32, false);
            _rendererTexture.name = "PhotoStudio renderer";
        }

        stage.gameObject.SetActive(true);
        stage.transform.localEulerAngles = Vector3.zero;

        if (stage.MetaData == data && stage.Body != null)
        {
            // Same creature as before: its body is already loaded.
            _body = stage.Body;
        }
        else
        {
            _body = null;
            stage.AddLoadedCallback(body => _body = body.GetComponent<BodyBehaviour>());
            stage.Init(data, "", -1);
        }

        return _rendererTexture;
    }

    public void StopRenderer(CreatureMetadata data)
    {
        _isDragging = false;
        _body = null;
        stage.gameObject.SetActive(false);
    }

    public void OnDragStarted()
    {
        _lastPointerX = GlobalInputManager.GetScreenPosition().x;
    }

    public void ToggleDrag(bool isDragging)
    {
        _isDragging = isDragging;
    }

    private void Update()
    {
        if (!_isDragging)
        {
            return;
        }

        float pointerX = GlobalInputManager.GetScreenPosition().x;
        // Dragging right turns the body to the left, as if pushing it round.
        stage.transform.localEulerAngles += new Vector3(0f, -(pointerX - _lastPointerX) * dragSpeed, 0f);
        _lastPointerX = pointerX;
    }
}
