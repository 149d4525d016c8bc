/*
 * Drives a loading screen built from a Resources prefab: a percent label, a tip line, a rotating
 * "float" tip and a fill bar. The fill bar is a mask whose width follows progress, plus an effect
 * pinned to the mask's right edge. SetSkin binds the children, captures the mask's full width and
 * the effect's start x from the skin as the reference for all progress math, and then resets the
 * bar to 0. The background is scaled to cover the canvas and replaced by a texture from persistent
 * storage when one exists, otherwise by a bundled one. The owner must call OnUpdate every frame
 * for the float tips to rotate, one tip every 2000 ms.
 */
using Init.Update;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Default
{
    class DefaultProgressBar
    {
        public GameObject prefab { get; private set; }
        /// <summary>
        /// The mask's width as authored in the skin; it stands for 100%.
        /// </summary>
        public float maskMaxWidth { get; private set; }
        /// <summary>
        /// The effect's authored x at 0%; UpdateProgress offsets it by the current fill width.
        /// </summary>
        public float fxInitX { get; private set; }

        private Text labTip;
        private Text labFloatTip;
        private Text labProgress;
        private Image imageBg;

        private Texture2D newestBg;

        private RectTransform maskRect;
        private RectTransform fxRect;
        private RectTransform anchor;
        private Vector2 _canvasSize;

        /// <summary>
        /// Environment.TickCount in ms at the last float-tip change; it starts at 0.
        /// </summary>
        private int beginTime;
        private string[] floatTipList;
        /// <summary>
        /// Kept one before the first element, so the first advance shows tip 0.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Cleared by Dispose and set again by UpdateFloatTip; while false, OnUpdate does nothing.
        /// </summary>
        private bool isUpdate = true;

        private const string newestBgName = "ProgressBarBg.png.u";
        public const int PANEL_WIDTH = 720;
        public const int PANEL_HEIGHT = 1440;

        public DefaultProgressBar()
        {
            // The skin is bound first so the background callback can find imageBg; if imageBg were
            // still null, the texture would only be stored.
            LoadDefaultSkin();
            LoadProgressBarBg();
        }

        private void LoadDefaultSkin()
        {
            var goProgressBarRes = Resources.Load("Dialog/ProgressBar", typeof(GameObject));
            prefab = (GameObject)UnityEngine.Object.Instantiate<UnityEngine.Object>(goProgressBarRes);
            GameObject.DontDestroyOnLoad(prefab);
            goProgressBarRes = null;

            SetSkin();
        }
        private void SetSkin()
        {
            Canvas canvas = prefab.GetComponentInChildren<Canvas>();
            // Kept for AdjustPosition.
            this._canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            anchor = prefab.transform.Find("Canvas/Pivot").GetComponent<RectTransform>();
            labTip = anchor.Find("labTip").GetComponent<Text>();
            labProgress = anchor.Find("Label").GetComponent<Text>();
            labFloatTip = anchor.Find("labFloatTip").GetComponent<Text>();
            imageBg = canvas.transform.Find("Image_bg").GetComponent<Image>();
            this.RecalculateImageSize(canvas);
            maskRect = anchor.Find("LoadBar_mask").GetComponent<RectTransform>();
            fxRect = anchor.Find("LoadBar_mask/LoadBar_fx").GetComponent<RectTransform>();

            // Both values must be read before UpdateProgress(0) below shrinks the mask, or the
            // full width would be captured as 0 and the bar would never grow.
            maskMaxWidth = maskRect.sizeDelta.x;
            fxInitX = fxRect.localPosition.x;

            InitLabProperty(labFloatTip, 29);
            InitLabProperty(labTip, 25);
            InitLabProgress();

            UpdateProgress(0);
        }

        /// <summary>
        /// Scales the background to cover the canvas while keeping its aspect ratio. For example,
        /// with a 720x1440 canvas and a 1080x1920 image, widthScale is 0.667 and heightScale is
        /// 0.75. The larger scale wins, giving 810x1440: the height fits exactly and the width
        /// overflows by 90.
        /// </summary>
        private void RecalculateImageSize(Canvas canvas)
        {
            RectTransform bgRectTransform = this.imageBg.transform as RectTransform;

            Vector2 canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            Vector2 bgSize = bgRectTransform.sizeDelta;

            float widthScale = canvasSize.x / bgSize.x;
            float heightScale = canvasSize.y / bgSize.y;

            if (widthScale < heightScale)
            {
                bgRectTransform.sizeDelta = new Vector2(bgSize.x * heightScale, canvasSize.y);
            }
            else
            {
                bgRectTransform.sizeDelta = new Vector2(canvasSize.x, bgSize.y * widthScale);
            }
        }
        private void LoadProgressBarBg()
        {
            // A texture saved under persistent storage takes priority over the one bundled in
            // Resources.
            string path = Application.persistentDataPath + "/RuntimeResource/Resources/" + newestBgName;
            if (File.Exists(path))
            {
                HttpWrappr.instance.LoadWwwTexture2DInLocal(path, OnLoadNewestBg);
            }
            else
            {
                newestBg = Resources.Load("Dialog/Image/Progress_bg") as Texture2D;
                // The bundled texture is loaded synchronously and routed through the same callback
                // as the file path.
                OnLoadNewestBg(null, newestBg);
            }
        }
        private void OnLoadNewestBg(string url, Texture2D bg)
        {
            // A null texture keeps whatever was stored earlier; the url argument is not read.
            if (bg != null)
            {
                this.newestBg = bg;
            }
            if (this.imageBg != null && this.newestBg != null)
            {
                // The sprite spans the whole texture with its pivot at the bottom-left corner.
                this.imageBg.sprite = Sprite.Create(this.newestBg, new Rect(0, 0, this.newestBg.width, this.newestBg.height), new Vector2(0, 0));
            }
        }

        public void UpdateSkin(GameObject skin)
        {
            if (skin == null)
            {
                Debug.LogError("[DefaultProgressBar]皮肤为空，无法更换！");
                return;
            }
            // Dispose clears isUpdate, so float tips stay frozen after a skin change until
            // UpdateFloatTip is called again. SetSkin then re-reads the mask width and effect
            // start from the new skin.
            Dispose();
            if (this.prefab != skin)
            {
                UnityEngine.Object.Destroy(this.prefab);
            }
            this.prefab = skin;
            SetSkin();
        }

        /// <summary>
        /// Input is clamped to 0..1 and the percent is truncated. For example, 0.456 shows "45%";
        /// with maskMaxWidth 500 the mask becomes 228 wide and the effect moves to fxInitX + 228.
        /// An input of 1.2 shows "100%".
        /// </summary>
        public void UpdateProgress(float progress)
        {
            if (progress > 1)
            {
                progress = 1;
            }
            if (progress < 0)
            {
                progress = 0;
            }
            labProgress.text = string.Format("{0}%", (int)(progress * 100));
            Vector2 size = maskRect.sizeDelta;
            size.x = progress * maskMaxWidth;
            maskRect.sizeDelta = size;

            Vector2 pos = fxRect.localPosition;
            pos.x = fxInitX + size.x;
            fxRect.localPosition = pos;
        }
        public void UpdateTip(string tip)
        {
            labTip.text = string.Format("{0}", string.IsNullOrEmpty(tip) ? string.Empty : tip);
        }

        /// <summary>
        /// Every Show restarts at 0% with an empty tip.
        /// </summary>
        public void Show()
        {
            UpdateProgress(0);
            labTip.text = string.Empty;
            if (!prefab.activeSelf)
            {
                prefab.SetActive(true);
            }
        }
        public void Close()
        {
            UpdateProgress(0);
            prefab.SetActive(false);
        }
        /// <summary>
        /// Only references are dropped; prefab is left alive for whoever received it.
        /// UpdateProgress and Show would throw afterwards until UpdateSkin rebinds.
        /// </summary>
        public void Dispose()
        {
            isUpdate = false;
            labTip = null;
            fxRect = null;
            maskRect = null;
            anchor = null;
            labProgress = null;
        }

        public void AdjustPosition(RectTransform transform)
        {
            if (transform == null)
            {
                return;
            }
            // Centres the given rect horizontally within the captured canvas size and sets y to
            // 116 minus the canvas height. For example, with a 720x1440 canvas and a 200-wide
            // rect, the position is (260, -1324).
            transform.anchoredPosition = new Vector2(_canvasSize.x / 2 - transform.sizeDelta.x / 2, 116 - _canvasSize.y);
        }

        public void UpdateFloatTip(string[] list)
        {
            // Resets the rotation so the next tick shows the first tip. beginTime is left
            // unchanged, so that tip appears once 2000 ms have passed since the previous change.
            index = -1;
            this.floatTipList = list;
            isUpdate = true;
        }
        public void OnUpdate()
        {
            if (!isUpdate)
            {
                return;
            }
            if (floatTipList == null || floatTipList.Length < 1)
            {
                return;
            }
            if (prefab == null || !prefab.activeSelf)
            {
                return;
            }
            // The int subtraction gives the elapsed time. Tips advance at most once per 2000 ms
            // and wrap around: with three tips the sequence is 0, 1, 2, 0.
            if (System.Environment.TickCount - beginTime >= 2000)
            {
                beginTime = System.Environment.TickCount;
                if (++index >= floatTipList.Length)
                {
                    index = 0;
                }
                if (index < 0)
                {
                    index = 0;
                }
                labFloatTip.text = floatTipList[index];
            }
        }

        private void InitLabProperty(Text lab, int fontSize)
        {
            if (lab == null)
            {
                return;
            }

            // An Outline is added only when the label has none, so an outline authored in the skin
            // is kept. The added one is semi-transparent (alpha 204/255) and offset one pixel
            // right and down.
            var outline = lab.gameObject.GetComponent<Outline>();
            if (outline == null)
            {
                outline = lab.gameObject.AddComponent<Outline>();
                outline.effectColor = new Color(59f / 255f, 19f / 255f, 0, 204f / 255f);
                outline.effectDistance = new Vector2(1, -1);
            }
        }
        private void InitLabProgress()
        {
            if (labProgress != null)
            {
                var outline = labProgress.gameObject.GetComponent<Outline>();
                // Same rule as InitLabProperty, but the added outline is black.
                if (outline == null)
                {
                    outline = labProgress.gameObject.AddComponent<Outline>();
                    outline.effectColor = new Color(0f / 255f, 0f / 255f, 0f / 255f, 204f / 255f);
                    outline.effectDistance = new Vector2(1, -1);
                }
            }
        }
    }
}
