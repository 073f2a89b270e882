// Plain stand-in, for this project, of the NGUI widgets that the game uses: a label's text, a
// sprite's alpha, and a scale tween that moves localScale between from and to in Update.
using System;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UISprite : MonoBehaviour
{
    public float alpha = 1f;
}

public class TweenScale : MonoBehaviour
{
    public Vector3 from = Vector3.zero;
    public Vector3 to = new Vector3(1, 1, 1);
    public float duration = 1f;

    float mFactor;
    int mDirection;

    public void PlayForward()
    {
        mDirection = 1;
    }

    public void PlayReverse()
    {
        mDirection = -1;
    }

    void Update()
    {
        if (mDirection == 0)
        {
            return;
        }
        mFactor = Math.Clamp(mFactor + mDirection * Time.deltaTime / duration, 0f, 1f);
        transform.localScale = from + (to - from) * mFactor;
        if (mFactor == 0f || mFactor == 1f)
        {
            mDirection = 0;
        }
    }
}
