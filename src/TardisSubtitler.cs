/*
 * Shows one subtitle line, blanking it while EnableSubtitles is false and deactivating its
 * GameObject whenever the text is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TardisSubtitler : MonoBehaviour
{
    [SerializeField] private Text m_Text;

    public static bool EnableSubtitles = false;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void Say(string s)
    {
        m_Text.text = EnableSubtitles ? s : string.Empty;
        this.gameObject.SetActive(!string.IsNullOrEmpty(m_Text.text));
    }

    public bool IsAlreadySaying(string s)
    {
        return string.Compare(s, m_Text.text) == 0;
    }
}
