/*
 * Grows a material's visible range by m_growSpeed per second, capped at 1, and sends _AlphaReduce
 * = 1 - range and _RangeScale = 1/range to the renderer's instance material. At speed 0.1, full
 * growth takes 10 seconds.
 */
using UnityEngine;

public class GrowingBranch : MonoBehaviour
{
    float m_visualRange;
    public float m_growSpeed = 0.1f;
    // Use this for initialization
    void Start()
    {
        m_visualRange = 0;
    }

    // Update is called once per frame
    void Update()
    {
        m_visualRange += m_growSpeed * Time.deltaTime;
        if (m_visualRange > 1)
        {
            m_visualRange = 1;
        }
        GetComponent<Renderer>().material.SetFloat("_AlphaReduce", 1 - m_visualRange);
        GetComponent<Renderer>().material.SetFloat("_RangeScale", 1.0f/m_visualRange);
    }
}
