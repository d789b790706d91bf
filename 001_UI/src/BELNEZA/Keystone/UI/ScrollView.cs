using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// A recycling list. It asks its Delegate for the cell count and each cell's prefab path, lays
    /// the cells one after another along the scroll axis inside the ScrollRect's content (Padding:
    /// x left, y top, z right, w bottom; Spacing between cells) and keeps live only the cells inside
    /// the viewport, which the Delegate fills in SetCell. Cells that leave the viewport go back to a
    /// pool per prefab path. SetDirty rebuilds every cell at the end of the frame.
    /// </summary>
    public class ScrollView : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        private const string UI_BUNDLE = "ui_bundle/";
        private const float SCROLL_TIME = 0.25f;

        public bool Horizontal;
        public float Spacing;
        public Vector4 Padding;

        /// <summary>
        /// Raised with true when the player starts dragging the list and false when he lets go.
        /// </summary>
        public event Action<bool> IsDragging;

        public IScrollViewDelegate Delegate { get; set; }

        private ScrollRect _scrollRect;
        private bool _dirty = true;
        private float _laidOutPosition = -1f;
        private List<string> _paths = new List<string>();
        private List<float> _offsets = new List<float>();
        private List<float> _sizes = new List<float>();
        private float _length;
        private Dictionary<int, ScrollViewCell> _cells = new Dictionary<int, ScrollViewCell>();
        private Dictionary<string, Stack<ScrollViewCell>> _pool = new Dictionary<string, Stack<ScrollViewCell>>();
        private Dictionary<string, float> _cellSizes = new Dictionary<string, float>();
        private Coroutine _scrolling;
        private int? _pendingIndex;
        private bool _pendingAnimated;

        public int PageCount
        {
            get
            {
                Rebuild();
                float page = ViewportLength;
                return page > 0f ? Mathf.Max(1, Mathf.CeilToInt((_length - 1f) / page)) : 1;
            }
        }

        public int CurrentPage
        {
            get
            {
                Rebuild();
                float page = ViewportLength;
                return page > 0f ? Mathf.RoundToInt(Position / page) : 0;
            }
        }

        private ScrollRect ScrollRect
        {
            get
            {
                if (_scrollRect == null)
                {
                    _scrollRect = GetComponent<ScrollRect>();
                }

                return _scrollRect;
            }
        }

        private RectTransform Content
        {
            get { return ScrollRect != null && ScrollRect.content != null ? ScrollRect.content : transform as RectTransform; }
        }

        /// <summary>
        /// The ScrollRect's viewport, else the scroll view's own rect.
        /// </summary>
        private RectTransform Viewport
        {
            get { return ScrollRect != null && ScrollRect.viewport != null ? ScrollRect.viewport : transform as RectTransform; }
        }

        private float ViewportLength
        {
            get
            {
                RectTransform viewport = Viewport;
                if (viewport == null || viewport == Content)
                {
                    return 0f;
                }

                return Horizontal ? viewport.rect.width : viewport.rect.height;
            }
        }

        /// <summary>
        /// How far the content is scrolled from its start.
        /// </summary>
        private float Position
        {
            get
            {
                RectTransform content = Content;
                if (content == null || content == Viewport)
                {
                    return 0f;
                }

                return Horizontal ? -content.anchoredPosition.x : content.anchoredPosition.y;
            }
            set
            {
                RectTransform content = Content;
                if (content == null || content == Viewport)
                {
                    return;
                }

                float position = Mathf.Clamp(value, 0f, Mathf.Max(0f, _length - ViewportLength));
                content.anchoredPosition = Horizontal ? new Vector2(-position, content.anchoredPosition.y) : new Vector2(content.anchoredPosition.x, position);
            }
        }

        public void SetDirty()
        {
            _dirty = true;
        }

        public void ScrollToIndex(int index)
        {
            ScrollToIndex(index, false);
        }

        /// <summary>
        /// Scrolls so that the cell at index starts the viewport (as far as the content allows);
        /// a list still to be rebuilt scrolls at its rebuild, once its Delegate has set its data.
        /// </summary>
        public void ScrollToIndex(int index, bool animated)
        {
            if (_dirty)
            {
                _pendingIndex = index;
                _pendingAnimated = animated;
                return;
            }

            if (_offsets.Count == 0)
            {
                return;
            }

            index = Mathf.Clamp(index, 0, _offsets.Count - 1);
            ScrollTo(_offsets[index] - (Horizontal ? Padding.x : Padding.y), animated);
        }

        public void ScrollToPage(int page)
        {
            Rebuild();
            page = Mathf.Clamp(page, 0, PageCount - 1);
            ScrollTo(page * ViewportLength, true);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (IsDragging != null)
            {
                IsDragging(true);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsDragging != null)
            {
                IsDragging(false);
            }
        }

        /// <summary>
        /// The cells are rebuilt after the frame's changes to the data, and updated when the list
        /// was scrolled.
        /// </summary>
        void LateUpdate()
        {
            if (_dirty)
            {
                Rebuild();
            }
            else if (!Mathf.Approximately(Position, _laidOutPosition))
            {
                UpdateCells();
            }
        }

        private void ScrollTo(float position, bool animated)
        {
            if (_scrolling != null)
            {
                StopCoroutine(_scrolling);
                _scrolling = null;
            }

            if (animated && gameObject.activeInHierarchy)
            {
                _scrolling = StartCoroutine(ScrollRoutine(position));
            }
            else
            {
                Position = position;
                UpdateCells();
            }
        }

        private IEnumerator ScrollRoutine(float target)
        {
            float start = Position;
            for (float t = 0f; t < SCROLL_TIME; t += Time.deltaTime)
            {
                Position = Mathf.Lerp(start, target, t / SCROLL_TIME);
                UpdateCells();
                yield return null;
            }

            Position = target;
            UpdateCells();
            _scrolling = null;
        }

        /// <summary>
        /// Asks the Delegate for the cells again, lays them out and fills the visible ones anew.
        /// </summary>
        private void Rebuild()
        {
            if (!_dirty)
            {
                return;
            }

            _dirty = false;
            foreach (KeyValuePair<int, ScrollViewCell> cell in _cells)
            {
                Recycle(_paths[cell.Key], cell.Value);
            }
            _cells.Clear();
            _paths.Clear();
            _offsets.Clear();
            _sizes.Clear();

            int count = Delegate != null ? Delegate.CellCount() : 0;
            float offset = Horizontal ? Padding.x : Padding.y;
            for (int i = 0; i < count; i++)
            {
                string path = Delegate.GetCellPath(i);
                float size = CellSize(path);
                _paths.Add(path);
                _offsets.Add(offset);
                _sizes.Add(size);
                offset += size + Spacing;
            }

            _length = count > 0 ? offset - Spacing + (Horizontal ? Padding.z : Padding.w) : 0f;
            RectTransform content = Content;
            if (content != null && content != Viewport)
            {
                content.sizeDelta = Horizontal ? new Vector2(_length, content.sizeDelta.y) : new Vector2(content.sizeDelta.x, _length);
            }

            Position = Position;
            UpdateCells();
            if (_pendingIndex.HasValue)
            {
                int index = _pendingIndex.Value;
                _pendingIndex = null;
                ScrollToIndex(index, _pendingAnimated);
            }
        }

        /// <summary>
        /// Recycles the cells that left the viewport and makes and fills the ones that came in. With
        /// no viewport size known every cell is live.
        /// </summary>
        private void UpdateCells()
        {
            float position = Position;
            float viewport = ViewportLength;
            _laidOutPosition = position;

            List<int> hidden = new List<int>();
            foreach (KeyValuePair<int, ScrollViewCell> cell in _cells)
            {
                if (!IsVisible(cell.Key, position, viewport))
                {
                    hidden.Add(cell.Key);
                }
            }
            for (int i = 0; i < hidden.Count; i++)
            {
                Recycle(_paths[hidden[i]], _cells[hidden[i]]);
                _cells.Remove(hidden[i]);
            }

            for (int i = 0; i < _offsets.Count; i++)
            {
                if (_cells.ContainsKey(i) || !IsVisible(i, position, viewport))
                {
                    continue;
                }

                ScrollViewCell cell = TakeCell(_paths[i]);
                if (cell == null)
                {
                    continue;
                }

                _cells.Add(i, cell);
                Place(cell, i);
                Delegate.SetCell(i, cell);
            }
        }

        private bool IsVisible(int index, float position, float viewport)
        {
            return viewport <= 0f || (_offsets[index] + _sizes[index] >= position && _offsets[index] <= position + viewport);
        }

        /// <summary>
        /// Anchors the cell to the top left of the content at its offset along the axis.
        /// </summary>
        private void Place(ScrollViewCell cell, int index)
        {
            RectTransform rect = cell.RectTransform;
            if (rect == null)
            {
                return;
            }

            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = Horizontal ? new Vector2(_offsets[index], -Padding.y) : new Vector2(Padding.x, -_offsets[index]);
        }

        private ScrollViewCell TakeCell(string path)
        {
            Stack<ScrollViewCell> pool;
            while (_pool.TryGetValue(path, out pool) && pool.Count > 0)
            {
                ScrollViewCell pooled = pool.Pop();
                if (pooled != null)
                {
                    pooled.gameObject.SetActive(true);
                    return pooled;
                }
            }

            GameObject prefab = LoadCellPrefab(path);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError("ScrollView: cell '" + path + "' not found.");
                return null;
            }

            GameObject go = Instantiate(prefab, Content != null ? (Transform)Content : transform, false);
            ScrollViewCell cell = go.GetComponent<ScrollViewCell>();
            return cell != null ? cell : go.AddComponent<ScrollViewCell>();
        }

        private void Recycle(string path, ScrollViewCell cell)
        {
            if (cell == null)
            {
                return;
            }

            cell.gameObject.SetActive(false);
            Stack<ScrollViewCell> pool;
            if (!_pool.TryGetValue(path, out pool))
            {
                pool = new Stack<ScrollViewCell>();
                _pool.Add(path, pool);
            }

            pool.Push(cell);
        }

        /// <summary>
        /// A cell's length along the axis, read once per prefab path from the prefab.
        /// </summary>
        private float CellSize(string path)
        {
            float size;
            if (!_cellSizes.TryGetValue(path, out size))
            {
                GameObject prefab = LoadCellPrefab(path);
                RectTransform rect = prefab != null ? prefab.transform as RectTransform : null;
                size = rect != null ? (Horizontal ? rect.rect.width : rect.rect.height) : 0f;
                _cellSizes.Add(path, size);
            }

            return size;
        }

        private static GameObject LoadCellPrefab(string path)
        {
            return AssetManager.Instance.LoadAsset(UI_BUNDLE + path + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
        }
    }
}
