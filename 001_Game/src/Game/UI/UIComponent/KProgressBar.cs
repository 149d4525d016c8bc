/*
 * Shows a fraction from 0 to 1 by scaling the child image named "bar" horizontally through a
 * Resizer added to it at Awake. Value and Percent read and write the same stored fraction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    public class KProgressBar : KContainer
    {
        private static string BAR = "bar";

        private Image _bar;
        private float _value = 1;
        private Resizer _resizer;

        protected override void Awake()
        {
            base.Awake();
            CreateChildren();
            Value = 1;
        }

        private void CreateChildren()
        {
            _bar = this.GetChildComponent<Image>(BAR);
            _resizer = _bar.gameObject.AddComponent<Resizer>();
        }

        public void SetSimpleType()
        {
            _bar.type = Image.Type.Simple;
        }

        public int Percent {
            // Truncates, so 0.999 reads as 99, while setting 50 stores 0.5.
            get { return (int)(_value * 100); }
            set {
                this.Value = value / 100f;
            }
        }

        public float Value {
            get { return _value; }
            set {
                // NaN compares unequal to everything, so a NaN value always passes this check and
                // reaches the branch below.
                if (value == _value) {
                    return;
                }
                // Logs an error and shows an empty bar.
                if (float.IsNaN(value)) {
                    Debug.LogError("进度条的值不能为NaN，请立即修复此bug！");
                    _value = 0f;
                    _resizer.ScaleX = 0f;
                    return;
                }
                // Out-of-range values are clamped, so 1.5 fills the bar and -0.2 empties it.
                _value = Mathf.Clamp(value, 0f, 1f);
                _resizer.ScaleX = _value;
            }
        }
    }
}
