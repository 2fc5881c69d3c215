/// <summary>
/// Back navigation (Escape, the Android back key): dialogs and overlays turn it off while they are
/// shown. The scripts have no back-key handler, so nothing reads it.
/// </summary>
public class BackButton
{
    private static BackButton s_Instance;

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
    }
}
