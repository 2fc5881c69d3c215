/*
 * Returns the SSCloudSavingGoogle instance as the ISSCloudSaving used for cloud saving.
 */
using GalriVo.DWU;

public static class CloudManager
{
    static bool didWarn;

    static public ISSCloudSaving GetInstance() {
        return SSCloudSavingGoogle.GetInstance();
    }
}
