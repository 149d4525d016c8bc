/*
 * Shows a modal yes/no dialog built from a Resources prefab and reports the user's choice through
 * a callback. The constructor clones the prefab, keeps the clone across scene loads, and binds its
 * labels and buttons, leaving it hidden. Show fills the texts, lays out one or two buttons and
 * makes the dialog visible. A click on either button hides the dialog and passes true for confirm
 * or false for cancel. UpdateSkin swaps in another GameObject with the same child layout. Dispose
 * unhooks the buttons and drops every reference except prefab, so the GameObject stays alive for
 * whoever holds it.
 */
using Init.Update;
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Default
{
    class DefaultConfirmBox
    {
        public GameObject prefab { get; private set; }

        private Text txtTip;
        private Text txtCancel;
        private Text txtConfirm;

        private Button btnCancel;
        private Button btnConfirm;

        private GameObject goCancel;
        private GameObject goConfirm;

        /// <summary>
        /// Set by each Show and cleared by Close and Dispose, so a dialog closed from code never
        /// calls back.
        /// </summary>
        private Action<bool> callback;
        private const string DEFAULT_OK = "OK";
        private const string DEFAULT_CANCEL = "Cancel";

        public DefaultConfirmBox() {
            LoadDefaultSkin();

        }
        private void LoadDefaultSkin()
        {
            var goConfirmRes = Resources.Load("Dialog/ConfirmBox", typeof(GameObject));
            // The clone, not the loaded asset, is what gets shown, and DontDestroyOnLoad keeps it
            // alive when scenes change.
            prefab = (GameObject)UnityEngine.Object.Instantiate<UnityEngine.Object>(goConfirmRes);
            GameObject.DontDestroyOnLoad(prefab);
            goConfirmRes = null;

            SetSkin();
        }
        private void SetSkin()
        {
            // The skin must contain these child paths; if one is missing, Transform.Find returns
            // null and the GetComponent call throws.
            txtTip = this.prefab.transform.Find("Canvas/labTip").GetComponent<Text>();
            this.goConfirm = this.prefab.transform.Find("Canvas/btnConfirm").gameObject;
            txtConfirm = goConfirm.transform.Find("Text").GetComponent<Text>();
            btnConfirm = goConfirm.GetComponent<Button>();
            this.goCancel = this.prefab.transform.Find("Canvas/btnCancel").gameObject;
            txtCancel = goCancel.transform.Find("Text").GetComponent<Text>();
            btnCancel = goCancel.GetComponent<Button>();

            this.prefab.SetActive(false);

            // Listeners are added on every bind, which is why UpdateSkin runs Dispose first.
            AddEvents();
        }
        public void UpdateSkin(GameObject skin)
        {
            if (skin == null)
            {
                Debug.LogError("[DefaultConfirmBox]皮肤为空，无法更换！");
                return;
            }
            // Dispose must run while the old buttons are still reachable, so their listeners come
            // off before the object is destroyed. Passing the current prefab back skips the
            // Destroy and only rebinds, still leaving a single listener per button.
            Dispose();
            if (this.prefab != skin)
            {
                UnityEngine.Object.Destroy(this.prefab);
            }
            this.prefab = skin;
            SetSkin();
        }

        public void Show(string msg, Action<bool> callback = null, string okText = null, string cancelText = null, bool isCancel = true)
        {
            this.callback = callback;
            // Null or empty texts fall back to the defaults, so Show("msg") shows the buttons "OK"
            // and "Cancel".
            txtConfirm.text = String.IsNullOrEmpty(okText) ? DEFAULT_OK : okText;
            txtCancel.text = String.IsNullOrEmpty(cancelText) ? DEFAULT_CANCEL : cancelText;
            txtTip.text = String.IsNullOrEmpty(msg) ? string.Empty : msg;

            Vector3 pos = goConfirm.transform.localPosition;
            // With a cancel button, confirm sits at local x = -100 to make room; without one, it
            // is centred at x = 0 and cancel is hidden.
            pos.x = isCancel ? -100 : 0;
            goConfirm.transform.localPosition = pos;
            goCancel.SetActive(isCancel);

            prefab.SetActive(true);
        }

        private void Hide()
        {
            if (prefab.activeSelf)
            {
                prefab.SetActive(false);
            }
        }
        /// <summary>
        /// Unlike a button click, this hides the dialog without invoking the callback.
        /// </summary>
        public void Close()
        {
            this.Hide();
            callback = null;
        }
        /// <summary>
        /// After this, Show would throw on the nulled text fields until UpdateSkin binds a skin
        /// again.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
            txtTip = null;
            txtConfirm = null;
            txtCancel = null;

            btnConfirm = null;
            btnCancel = null;
            goCancel = null;
            goConfirm = null;
            callback = null;
        }
        private void AddEvents()
        {
            btnConfirm.onClick.AddListener(OnConfirm);
            btnCancel.onClick.AddListener(OnCancel);
        }
        private void RemoveEvents()
        {
            btnConfirm.onClick.RemoveListener(OnConfirm);
            btnCancel.onClick.RemoveListener(OnCancel);
        }

        private void OnConfirm()
        {
            // Hiding happens before the callback, so a callback that calls Show again leaves the
            // dialog open.
            this.Hide();
            if (callback != null)
            {
                callback(true);
            }
        }
        private void OnCancel()
        {
            this.Hide();
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
