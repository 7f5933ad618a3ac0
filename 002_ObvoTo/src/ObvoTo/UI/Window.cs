/*
 * Wraps a window prefab that has a child named "Content" and a child named "TitleText" carrying a
 * Text. Awake caches these, together with the starting rect size. SetWidth and SetHeight resize
 * along the current anchors and keep the cached size in step. Visibility is switched with
 * SetActive on the window or its content, and ToForeground draws it on top of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObvoTo.UI {
    public class Window : MonoBehaviour {
        float width, height;
        GameObject windowObject;
        RectTransform rectTransform;
        GameObject content;
        Transform contentTransform;
        Text titleText;
        
        public float Width {
            get {
                return width;
            }
        }
        
        public float Height {
            get {
                return height;
            }
        }
        
        public string Title {
            get {
                return titleText.text;
            }
            set {
                titleText.text = value;
            }
        }
        
        public bool IsVisible {
            get {
                // activeInHierarchy is false whenever any parent is inactive, even if this object
                // is active.
                return windowObject.activeInHierarchy;
            }
        }
        
        public bool IsContentVisible {
            get {
                return content.activeInHierarchy;
            }
        }
        
        /// <summary>
        /// Every other member depends on the fields cached here, so an override has to run this.
        /// </summary>
        protected virtual void Awake() {
            windowObject = gameObject;
            rectTransform = GetComponent<RectTransform>();
            contentTransform = GetContentTransform();
            content = contentTransform.gameObject;
            titleText = rectTransform.Find("TitleText").GetComponent<Text>();
            
            Rect rect = rectTransform.rect;
            width = rect.width;
            height = rect.height;
        }
        
        public void SetParent(Transform parent) {
            // Passing false keeps the local anchored layout instead of preserving the world
            // position.
            rectTransform.SetParent(parent, false);
        }
        
        public T GetContent<T>(string path) where T : Component {
            return GetContentTransform().Find(path).GetComponent<T>();
        }
        
        /// <summary>
        /// The lazy lookup lets GetContent work even before Awake has cached the content transform.
        /// </summary>
        public Transform GetContentTransform() {
            if (contentTransform == null)
                contentTransform = transform.Find("Content");
            
            return contentTransform;
        }
        
        public Transform GetContentTransform(string path) {
            // Reads the field directly, so it relies on Awake or GetContentTransform() having set
            // it.
            return contentTransform.Find(path);            
        }
        
        public void SetWidth(float w) {
            width = w;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
        
        public void SetHeight(float h) {
            height = h;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
        
        public void SetSize(float width, float height) {
            SetWidth(width);
            SetHeight(height);
        }
        
        public void ShowContent(bool show) {
            content.SetActive(show);
        }
        
        public void SetVisible(bool visible) {
            windowObject.SetActive(visible);
        }
        
        public void ToForeground() {
            rectTransform.SetAsLastSibling();
        }
    }
}
