/// <summary>
/// Whether back navigation (Escape, the Android back key) is allowed; dialogs and overlays turn
/// it off while they are shown.
/// </summary>
public class BackButton
{
    private static BackButton s_Instance;
    private bool m_Enabled = true;

    public static BackButton Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new BackButton();
            }
            return s_Instance;
        }
    }

    public void EnableBackButton(bool enabled)
    {
        m_Enabled = enabled;
    }
}
