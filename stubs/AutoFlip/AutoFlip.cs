// Stand-in for AutoFlip, the page-flip animation of a book: a flip takes PageFlipTime seconds of frames, then the
// book shows the next (right) or previous (left) page. Nothing is drawn; a flip asked for during a flip is ignored.
using System.Collections;
using UnityEngine;

public class AutoFlip : MonoBehaviour
{
    public float PageFlipTime = 1f;
    bool m_Flipping;

    public void FlipRightPage() { Flip(1); }
    public void FlipLeftPage() { Flip(-1); }

    void Flip(int pages)
    {
        if (m_Flipping || !isActiveAndEnabled) return;
        StartCoroutine(Flipping(pages));
    }

    IEnumerator Flipping(int pages)
    {
        m_Flipping = true;
        yield return new WaitForSeconds(PageFlipTime);
        m_Flipping = false;
    }
}
