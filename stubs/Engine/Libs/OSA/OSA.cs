// Stand-in for the Optimized ScrollView Adapter asset (Com.TheFallenGames.OSA.*): a vertical list adapter without
// virtualization: one views holder per item, instantiated from the item prefab under the content, laid out top-down
// and scrolled by moving the items; UpdateViewsHolder runs for new items and for items whose index changed.
using System;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using UnityEngine;

namespace Com.TheFallenGames.OSA.Core
{
    /// <summary>What SimpleDataHelper needs from an adapter.</summary>
    public interface IOSA
    {
        void ResetItems(int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false);
        void InsertItems(int index, int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false);
        void RemoveItems(int index, int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false);
    }

    /// <summary>
    /// Only vertical lists are possible here, unlike OSA's params, which also set orientation and a
    /// viewport. Items always run top-down inside the adapter's own rect.
    /// </summary>
    [Serializable]
    public class BaseParams
    {
        /// <summary>Parent of the item views; created under the adapter when not set.</summary>
        public RectTransform Content;

        /// <summary>Item height used when the prefab has none.</summary>
        public float DefaultItemSize = 100f;

        /// <summary>Gap between items.</summary>
        public float ContentSpacing;
    }

    public abstract class AbstractViewsHolder
    {
        public RectTransform root;

        public int ItemIndex { get; set; }

        /// <summary>Instantiates the prefab under the parent, then CollectViews.</summary>
        public virtual void Init(RectTransform rootPrefab, RectTransform parent, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = UnityEngine.Object.Instantiate(rootPrefab, parent, false);
            root.name = rootPrefab.name + " " + itemIndex;
            if (activateRootGameObject) root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            if (callCollectViews) CollectViews();
        }

        public virtual void CollectViews()
        {
        }

        public virtual void OnBeforeDestroy()
        {
        }
    }

    public class BaseItemViewsHolder : AbstractViewsHolder
    {
    }

    /// <summary>
    /// This stub builds one views holder per item up front and destroys it when the item is
    /// removed, unlike OSA, which keeps views holders only for the items in view and recycles them
    /// while scrolling. So CreateViewsHolder runs once per item, and UpdateViewsHolder runs only
    /// for new items and for items whose index changed, never during a scroll.
    /// </summary>
    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        /// <summary>Never null, like any serialized plain class field.</summary>
        [SerializeField] protected TParams _Params = (TParams)Activator.CreateInstance(typeof(TParams));

        /// <summary>Views holders in item order (here every item has one).</summary>
        protected List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();

        private int _itemsCount;
        private float _scroll;              // distance scrolled from the top, 0..max
        private bool _animating;
        private float _animFrom;
        private float _animTo;
        private float _animTime;
        private float _animDuration;
        private Vector2 _velocity;

        public TParams Parameters { get { return _Params; } }

        public bool IsInitialized { get; private set; }

        /// <summary>No pointer drags on the list here.</summary>
        public bool IsDragging { get { return false; } }

        /// <summary>Content velocity in units/s (positive y = scrolling down the list).</summary>
        public Vector2 Velocity { get { return _velocity; } }

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);

        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        protected virtual void Start()
        {
            Init();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// There is no drag or inertia in this stub. The content moves only through
        /// SetNormalizedPosition and SmoothScrollTo, and Velocity is just the animation's change of
        /// scroll this frame divided by the unscaled frame time, so it drops to zero on the frame
        /// after the animation ends.
        /// </summary>
        protected virtual void Update()
        {
            float before = _scroll;
            if (_animating)
            {
                _animTime += Time.unscaledDeltaTime;
                float t = _animDuration <= 0f ? 1f : Mathf.Clamp01(_animTime / _animDuration);
                float eased = t * t * (3f - 2f * t);
                _scroll = Mathf.Lerp(_animFrom, _animTo, eased);
                if (t >= 1f) _animating = false;
                ClampScroll();
                Layout();
            }
            float dt = Time.unscaledDeltaTime;
            _velocity = dt > 0f ? new Vector2(0f, (_scroll - before) / dt) : Vector2.zero;
        }

        /// <summary>Prepares params and content and builds the views of the current items (safe to call twice).</summary>
        public void Init()
        {
            if (IsInitialized) return;
            if (_Params == null) _Params = (TParams)Activator.CreateInstance(typeof(TParams));
            if (_Params.Content == null)
            {
                var go = new GameObject("Content", typeof(RectTransform));
                var content = (RectTransform)go.transform;
                content.SetParent(transform, false);
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f);
                content.anchoredPosition = Vector2.zero;
                content.sizeDelta = Vector2.zero;
                _Params.Content = content;
            }
            IsInitialized = true;
            for (int i = 0; i < _itemsCount; i++) _VisibleItems.Add(MakeViews(i));
            AfterChange(0);
        }

        public int GetItemsCount()
        {
            return _itemsCount;
        }

        /// <summary>
        /// Every item has a views holder here, so vhIndex equals the item index, whereas in OSA it
        /// counts only the views holders currently in view.
        /// </summary>
        public TItemViewsHolder GetItemViewsHolder(int vhIndex)
        {
            return vhIndex >= 0 && vhIndex < _VisibleItems.Count ? _VisibleItems[vhIndex] : null;
        }

        /// <summary>
        /// keepVelocity is ignored, and contentPanEndEdgeStationary only keeps the current scroll
        /// distance (then clamped), unlike OSA, which keeps the content's end edge in place.
        /// </summary>
        public void ResetItems(int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            itemsCount = Math.Max(0, itemsCount);
            _itemsCount = itemsCount;
            if (!IsInitialized) return;
            foreach (var vh in _VisibleItems) DestroyViews(vh);
            _VisibleItems.Clear();
            for (int i = 0; i < itemsCount; i++) _VisibleItems.Add(MakeViews(i));
            if (!contentPanEndEdgeStationary) _scroll = 0f;
            _animating = false;
            AfterChange(0);
        }

        /// <summary>
        /// contentPanEndEdgeStationary and keepVelocity are ignored here, unlike OSA. The scroll
        /// distance from the top is kept, so items inserted above the view push the visible items
        /// down.
        /// </summary>
        public void InsertItems(int index, int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            if (itemsCount <= 0) return;
            index = Mathf.Clamp(index, 0, _itemsCount);
            _itemsCount += itemsCount;
            if (!IsInitialized) return;
            var created = new List<TItemViewsHolder>();
            for (int i = 0; i < itemsCount; i++) created.Add(MakeViews(index + i, false));
            _VisibleItems.InsertRange(index, created);
            foreach (var vh in created) UpdateViewsHolder(vh);
            AfterChange(index + itemsCount);
        }

        /// <summary>
        /// Both flags are ignored here, unlike OSA, which honours them when removing items.
        /// </summary>
        public void RemoveItems(int index, int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            if (itemsCount <= 0 || index < 0 || index >= _itemsCount) return;
            itemsCount = Math.Min(itemsCount, _itemsCount - index);
            _itemsCount -= itemsCount;
            if (!IsInitialized) return;
            for (int i = 0; i < itemsCount; i++) DestroyViews(_VisibleItems[index + i]);
            _VisibleItems.RemoveRange(index, itemsCount);
            AfterChange(index);
        }

        /// <summary>Height of the visible area (the adapter's own rect).</summary>
        public float GetViewportSize()
        {
            var rt = transform as RectTransform;
            return rt != null ? rt.rect.height : 0f;
        }

        /// <summary>1 = top of the list, 0 = bottom (like ScrollRect).</summary>
        public double GetNormalizedPosition()
        {
            float max = MaxScroll();
            return max <= 0f ? 1d : 1d - _scroll / max;
        }

        public void SetNormalizedPosition(double normalizedPosition)
        {
            _animating = false;
            float max = MaxScroll();
            _scroll = (float)((1d - Math.Max(0d, Math.Min(1d, normalizedPosition))) * max);
            ClampScroll();
            Layout();
        }

        /// <summary>Scrolls to the item over `duration` seconds (unscaled time). Returns false when there is no such item.</summary>
        public bool SmoothScrollTo(int itemIndex, float duration, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f)
        {
            if (itemIndex < 0 || itemIndex >= _VisibleItems.Count) return false;
            _animFrom = _scroll;
            _animTo = Mathf.Clamp(TargetScroll(itemIndex, normalizedOffsetFromViewportStart, normalizedPositionOfItemPivotToUse), 0f, MaxScroll());
            _animTime = 0f;
            _animDuration = duration;
            _animating = true;
            if (duration <= 0f)
            {
                _scroll = _animTo;
                _animating = false;
                Layout();
            }
            return true;
        }

        public bool IsAnyAnimationRunning()
        {
            return _animating;
        }

        // ---------------------------------------------------------------- internals

        private TItemViewsHolder MakeViews(int itemIndex, bool update = true)
        {
            var vh = CreateViewsHolder(itemIndex);
            vh.ItemIndex = itemIndex;
            if (update) UpdateViewsHolder(vh);
            return vh;
        }

        private void DestroyViews(TItemViewsHolder vh)
        {
            vh.OnBeforeDestroy();
            if (vh.root != null) Destroy(vh.root.gameObject);
        }

        /// <summary>Renumbers (and renames) the items from `firstMoved` on, re-binds those whose index changed, re-lays out.</summary>
        private void AfterChange(int firstMoved)
        {
            for (int i = 0; i < _VisibleItems.Count; i++)
            {
                var vh = _VisibleItems[i];
                if (vh.ItemIndex != i)
                {
                    vh.ItemIndex = i;
                    vh.root.name = vh.root.name.Substring(0, vh.root.name.LastIndexOf(' ') + 1) + i;
                    if (i >= firstMoved) UpdateViewsHolder(vh);
                }
            }
            foreach (var vh in _VisibleItems)
            {
                if (vh.root != null) vh.root.SetAsLastSibling();
            }
            ClampScroll();
            Layout();
        }

        private float ItemSize(TItemViewsHolder vh)
        {
            if (vh.root == null) return 0f;
            float h = vh.root.sizeDelta.y;
            if (h <= 0f) h = _Params != null ? _Params.DefaultItemSize : 100f;
            return h;
        }

        private float Spacing { get { return _Params != null ? _Params.ContentSpacing : 0f; } }

        private float ContentSize()
        {
            float total = 0f;
            for (int i = 0; i < _VisibleItems.Count; i++)
            {
                total += ItemSize(_VisibleItems[i]);
                if (i > 0) total += Spacing;
            }
            return total;
        }

        private float MaxScroll()
        {
            return Mathf.Max(0f, ContentSize() - GetViewportSize());
        }

        private void ClampScroll()
        {
            _scroll = Mathf.Clamp(_scroll, 0f, MaxScroll());
        }

        private float TargetScroll(int itemIndex, float normalizedOffsetFromViewportStart, float normalizedPositionOfItemPivotToUse)
        {
            float start = 0f;
            for (int i = 0; i < _VisibleItems.Count && i < itemIndex; i++) start += ItemSize(_VisibleItems[i]) + Spacing;
            float size = itemIndex >= 0 && itemIndex < _VisibleItems.Count ? ItemSize(_VisibleItems[itemIndex]) : 0f;
            return start + size * normalizedPositionOfItemPivotToUse - GetViewportSize() * normalizedOffsetFromViewportStart;
        }

        /// <summary>Items hang from the top of the content, one under the other, stretched across its width;
        /// anchoredPosition.y is the item centre relative to the viewport top (negative = below it).</summary>
        private void Layout()
        {
            float y = 0f;
            foreach (var vh in _VisibleItems)
            {
                if (vh.root == null) continue;
                float size = ItemSize(vh);
                var rt = vh.root;
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(0f, size);
                rt.anchoredPosition = new Vector2(0f, -(y + size / 2f) + _scroll);
                y += size + Spacing;
            }
            if (_Params != null && _Params.Content != null)
            {
                var s = _Params.Content.sizeDelta;
                _Params.Content.sizeDelta = new Vector2(s.x, y);
            }
        }
    }
}

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        /// <summary>Template of one item; each item is a copy of it.</summary>
        public RectTransform ItemPrefab;
    }
}

namespace Com.TheFallenGames.OSA.CustomAdapters.GridView
{
    internal static class NamespaceAnchor { }
}

namespace Com.TheFallenGames.OSA.DataHelpers
{
    /// <summary>A List of models kept in step with an adapter: each change to the list tells the adapter.</summary>
    public class SimpleDataHelper<T>
    {
        private readonly IOSA _adapter;
        private readonly bool _keepVelocityOnCountChange;

        public List<T> List { get; private set; }

        public SimpleDataHelper(IOSA iAdapter, bool keepVelocityOnCountChange = true)
        {
            _adapter = iAdapter;
            _keepVelocityOnCountChange = keepVelocityOnCountChange;
            List = new List<T>();
        }

        public int Count { get { return List.Count; } }

        public T this[int index] { get { return List[index]; } }

        public void InsertItems(int index, IList<T> models, bool freezeEndEdge = false)
        {
            if (models == null) return;
            List.InsertRange(index, models);
            _adapter.InsertItems(index, models.Count, freezeEndEdge, _keepVelocityOnCountChange);
        }

        public void InsertItemsAtStart(IList<T> models, bool freezeEndEdge = false)
        {
            InsertItems(0, models, freezeEndEdge);
        }

        public void InsertItemsAtEnd(IList<T> models, bool freezeEndEdge = false)
        {
            InsertItems(List.Count, models, freezeEndEdge);
        }

        public void RemoveItems(int index, int count, bool freezeEndEdge = false)
        {
            List.RemoveRange(index, count);
            _adapter.RemoveItems(index, count, freezeEndEdge, _keepVelocityOnCountChange);
        }

        public void ResetItems(IList<T> models, bool freezeEndEdge = false)
        {
            List.Clear();
            if (models != null) List.AddRange(models);
            _adapter.ResetItems(List.Count, freezeEndEdge, _keepVelocityOnCountChange);
        }
    }
}
