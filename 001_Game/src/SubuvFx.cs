/*
 * Plays a sprite-sheet animation on targetObj's material by scaling _MainTex to one grid cell and
 * moving its offset from cell to cell. Start maps each 1-based frame index to a cell offset,
 * filling rows from the bottom or the top depending on isSequence. It also shows the first frame.
 * Update advances the index either every fPS rendered frames or every delayTime seconds. After the
 * last frame it either wraps to frame 1, with an optional loopInterval pause, or stops for good.
 * With isRandom, each step shows a random cell instead of the one at _curIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubuvFx : FXBehaviour
{
    /// <summary>
    /// Columns and rows of the sheet. Their product is the frame count, and each must be non-zero
    /// because Start divides by them.
    /// </summary>
    public int horilzonalTexNum = 1;
    public int verticallyTexNum = 1;
    public bool isSequence;
    public bool isLoop;
    public bool isFPS = true;
    /// <summary>
    /// A count of Update calls per step, not a rate: 3 means the frame changes on every third
    /// Update.
    /// </summary>
    public int fPS = 1;
    public float delayTime = 0.2f;
    public bool isRandom;
    /// <summary>
    /// Seconds to hold frame 1 after wrapping in loop mode. Zero means no pause.
    /// </summary>
    public float loopInterval;

    /// <summary>
    /// 指定目标物体
    /// </summary>
    public GameObject targetObj;

    /// <summary>
    /// 开始调用动画的时间
    /// </summary>
    public float invokeTime;

    private int _texNum;
    /// <summary>
    /// Frame indices start at 1 to match the keys in _posDict.
    /// </summary>
    private int _curIndex = 1;
    private int _framePre;
    private float _timePre;
    /// <summary>
    /// Once cleared by a non-looping run reaching its end, Update does nothing again.
    /// </summary>
    private bool _update = true;
    private float[] _timeArray = new float[4];
    private bool _loopWait;

    /// <summary>
    /// 目标物体上的MeshRenderer组件引用
    /// </summary>
    private MeshRenderer _mr;

    /// <summary>
    /// 存储指定序列与对应的偏移量
    /// </summary>
    private Dictionary<int, Vector2> _posDict;

    void Start()
    {
        _posDict = new Dictionary<int, Vector2>();
        _texNum = horilzonalTexNum * verticallyTexNum;
        _mr = targetObj.GetComponent<MeshRenderer>();
        int x = 0;
        int y = 0;
        // A 4 by 2 sheet gives a cell scale of 0.25 by 0.5.
        float scaleX = 1.0f / horilzonalTexNum;
        float scaleY = 1.0f / verticallyTexNum;

        //根据当前选择的播放模式，计算序列图的坐标，确定纹理偏移量
        if (isSequence)
        {
            for (int i = 0; i < _texNum; i++)
            {
                // For a 4 by 2 sheet, frame 1 is (0,0), frame 4 is (0.75,0) and frame 5 is
                // (0,0.5), so frames start in the bottom row because UV origin is bottom-left.
                _posDict.Add(i + 1, new Vector2(x * scaleX, y * scaleY));
                if (++x >= horilzonalTexNum)
                {
                    x = 0;
                    y++;
                }
            }
        }
        else
        {
            // This order starts at the top row: for a 4 by 2 sheet, frame 1 is (0,0.5) and frame 5
            // is (0,0).
            y = verticallyTexNum - 1;
            for (int i = 0; i < _texNum; i++)
            {
                _posDict.Add(i + 1, new Vector2(x * scaleX, y * scaleY));
                if (++x >= horilzonalTexNum)
                {
                    x = 0;
                    y--;
                }
            }
        }
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the material are not affected.
        _mr.material.SetTextureScale("_MainTex", new Vector2(scaleX, scaleY));

        //如果invokeTime不为0则延迟该时间后显示物体
        if (invokeTime != 0.0f)
        {
            targetObj.SetActive(false);
            Invoke("InvokeFunc", invokeTime);
        }

        // Shows the first frame, or a random cell, right away instead of waiting for the first
        // step.
        SetTextureUV();
    }

    private void InvokeFunc()
    {
        targetObj.SetActive(true);
    }

    void SetTextureUV()
    {
        // Random mode ignores _curIndex for display, may repeat the same cell, and still uses
        // _curIndex to decide when a run ends.
        if (isRandom)
            _mr.material.SetTextureOffset("_MainTex", _posDict[GetRandomIndex()]);
        else
            _mr.material.SetTextureOffset("_MainTex", _posDict[_curIndex]);
    }

    private int GetRandomIndex()
    {
        // The integer overload excludes the maximum, so this returns 1 through _texNum.
        return UnityEngine.Random.Range(1, _texNum + 1);
    }

    void Update()
    {
        if (!_update)
            return;

        // During the loop pause, frame changes are held until the accumulated time reaches
        // loopInterval; then frame 1 is shown and stepping resumes.
        if (_loopWait)
        {
            _timePre += Time.deltaTime;
            if (_timePre >= loopInterval)
            {
                _timePre = 0.0f;
                _loopWait = false;
                SetTextureUV();
            }
            return;
        }

        //FPS模式先判断帧条件
        if (isFPS)
        {
            _framePre++;
            if (_framePre >= fPS)
            {
                _framePre = 0;
                // With 8 frames, stepping past frame 8 makes the index 9, which wraps to 1 or ends
                // the run.
                if (++_curIndex > _texNum)
                {
                    if (isLoop)
                    {
                        _curIndex = 1;
                        if (loopInterval != 0)
                        {
                            // The pause timer starts with this frame's delta. If that alone
                            // already covers loopInterval, there is no wait and frame 1 is shown
                            // now.
                            _timePre = Time.deltaTime;
                            if (_timePre < loopInterval)
                            {
                                _loopWait = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The last frame stays on screen because the offset is left unchanged.
                        _update = false;
                        return;
                    }
                }
                SetTextureUV();
            }
        }
        // 延时模式先判断时间条件
        else
        {
            _timePre += Time.deltaTime;
            if (_timePre >= delayTime)
            {
                // The timer resets to zero rather than keeping the overshoot, so each step takes
                // at least delayTime and small frame-time excess is dropped.
                _timePre = 0.0f;
                if (++_curIndex > _texNum)
                {
                    if (isLoop)
                    {
                        _curIndex = 1;
                        if (loopInterval != 0)
                        {
                            _timePre = Time.deltaTime;
                            if (_timePre < loopInterval)
                            {
                                _loopWait = true;
                                return;
                            }
                            // Clears the seeded delta when no pause was needed, so the next step
                            // waits a full delayTime.
                            _timePre = 0;
                        }
                    }
                    else
                    {
                        _update = false;
                        return;
                    }
                }

                SetTextureUV();
            }
        }
    }

    /// <summary>
    /// 手动生成mesh片方法
    /// </summary>
    private void DrawMesh()
    {
        // Builds a 100 by 100 quad from two triangles with six unshared vertices and UV 0..1, then
        // gives it to targetObj's MeshFilter.
        MeshFilter mf = targetObj.GetComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        Vector3[] vts = new Vector3[6];
        Vector2[] uvs = new Vector2[6];
        int[] tris = new int[6];
        vts[0] = new Vector3(0, 0);
        vts[1] = new Vector3(0, 100);
        vts[2] = new Vector3(100, 100);
        vts[3] = new Vector3(100, 100);
        vts[4] = new Vector3(100, 0);
        vts[5] = new Vector3(0, 0);
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(0, 1);
        uvs[2] = new Vector2(1, 1);
        uvs[3] = new Vector2(1, 1);
        uvs[4] = new Vector2(1, 0);
        uvs[5] = new Vector2(0, 0);

        for (int i = 0; i < 6; i++)
            tris[i] = i;

        mesh.vertices = vts;
        mesh.uv = uvs;
        mesh.triangles = tris;
        mf.mesh = mesh;
    }
}
