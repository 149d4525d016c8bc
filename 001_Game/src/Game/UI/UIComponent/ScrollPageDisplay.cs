/*
 * Keeps one page marker per page, cloned from the first child, centred under a view, and
 * highlights the current page's marker. SetTotalPage shrinks or grows the marker list and
 * re-places the markers that remain, either creating new ones at once or one per frame.
 * SetCurrentPage updates the highlight on every existing marker, and markers added later read the
 * stored page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI.UIComponent
{
    // 页码标记: 每页一个, 由第一个子节点(模板)克隆而来, 在 view 的宽度上居中排成一行;
    // 当前页的标记显示其子节点 "current", 其它标记隐藏它.
    public class ScrollPageDisplay : MonoBehaviour
    {
        private const string CURRENT = "current";

        // 相邻两个标记中心的距离, 以标记的宽度计
        public float markerPitch = 2f;

        private GameObject _template;
        private List<GameObject> _markers = new List<GameObject>();
        private int _currentPage;
        private Vector3[] _corners = new Vector3[4];

        public void SetTotalPage(int total, RectTransform view, bool byCoroutine)
        {
            if (_template == null)
            {
                // The first child becomes the template on the first call and is deactivated.
                // Clones are parented after it, as later siblings, so none of them becomes child
                // 0.
                _template = transform.GetChild(0).gameObject;
                _template.SetActive(false);
            }

            // Stops an earlier per-frame fill, so it cannot keep adding markers for an old total.
            StopAllCoroutines();
            while (_markers.Count > total)
            {
                Destroy(_markers[_markers.Count - 1]);
                _markers.RemoveAt(_markers.Count - 1);
            }
            for (int i = 0; i < _markers.Count; i++)
            {
                // Existing markers are moved again because their positions depend on total.
                PlaceMarker(i, total, view);
            }

            if (byCoroutine)
            {
                // Markers the coroutine creates later are placed with this total and view.
                StartCoroutine(AddMarkers(total, view));
            }
            else
            {
                while (_markers.Count < total)
                {
                    AddMarker(total, view);
                }
            }
        }

        public void SetCurrentPage(int page)
        {
            _currentPage = page;
            for (int i = 0; i < _markers.Count; i++)
            {
                ShowCurrent(i);
            }
        }

        // 每帧创建一个标记
        private IEnumerator AddMarkers(int total, RectTransform view)
        {
            while (_markers.Count < total)
            {
                AddMarker(total, view);
                yield return null;
            }
        }

        private void AddMarker(int total, RectTransform view)
        {
            GameObject marker = Instantiate(_template);
            marker.transform.SetParent(transform);
            marker.SetActive(true);
            _markers.Add(marker);
            PlaceMarker(_markers.Count - 1, total, view);
            ShowCurrent(_markers.Count - 1);
        }

        private void PlaceMarker(int index, int total, RectTransform view)
        {
            view.GetWorldCorners(_corners);
            float center = (_corners[0].x + _corners[2].x) / 2;

            Transform marker = _markers[index].transform;
            (marker as RectTransform).GetWorldCorners(_corners);
            float pitch = (_corners[2].x - _corners[0].x) * markerPitch;
            float markerCenter = (_corners[0].x + _corners[2].x) / 2;

            Vector3 position = marker.position;
            // Shifts the marker so its centre lands at the view centre plus its offset from the
            // middle index. E.g. with pitch 20 and total 3, indexes 0, 1, 2 land at -20, 0, +20;
            // with total 4 they land at -30, -10, +10, +30.
            position.x += center + (index - (total - 1) / 2f) * pitch - markerCenter;
            marker.position = position;
        }

        private void ShowCurrent(int index)
        {
            // Exactly one marker shows "current" when the page is in range, and none when it is
            // out of range.
            KComponentUtil.GetChild(_markers[index], CURRENT).SetActive(index == _currentPage);
        }
    }
}
