/*
 * Scrolls a shared material's _Offset by _Speed per second; each time the offset leaves -1..1, it
 * resets to 0 and waits _Interval seconds. With _IsLimit set, each completed sweep decrements
 * _LimitCount, and once it reaches zero the offset stays at _StartOffset. Worked: speed 0.5 makes
 * one sweep every 2 seconds, plus the wait.
 */
using UnityEngine;

public class LogoFlash : MonoBehaviour
{
    public bool _IsLimit = false;
    public float _Interval = 0f;
    public int _LimitCount = 5;

    public float _Speed = 0.5f;
    public float _StartOffset = 0;

    float _Offset = 0;
    float _Wait = 0;

    // Update is called once per frame
	void Update () 
    {
        if (_IsLimit && _LimitCount < 1)
        {
            this.GetComponent<Renderer>().sharedMaterial.SetFloat("_Offset", _StartOffset + _Offset);
            return;
        }

        if (_Wait > 0)
        {
            _Wait -= Time.deltaTime;
        }
        else
        {
            _Offset += _Speed * Time.deltaTime;

            if (_Offset > 1d || _Offset < -1f)
            {
                _Offset = 0f;
                _Wait = _Interval;
                if (_IsLimit)
                {
                    _LimitCount--;
                }
            }
        }

        this.GetComponent<Renderer>().sharedMaterial.SetFloat("_Offset", _StartOffset + _Offset);

	}
}
