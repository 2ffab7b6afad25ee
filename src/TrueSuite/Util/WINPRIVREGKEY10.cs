namespace TrueSuite.Util
{
    /// <summary>
    /// The roots that CRegistryServices handles, numbered as RegistryRootKeys is.
    /// </summary>
    public enum WINPRIVREGKEY10
    {
        HKEY_LOCAL_MACHINE = 0,
        HKEY_CURRENT_USER = 1,
        HKEY_CLASSES_ROOT = 2
    }
}
