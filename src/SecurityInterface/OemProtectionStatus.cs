namespace SecurityInterface
{
    /// <summary>
    /// Outcome of verifying or setting an OEM password.
    /// </summary>
    public enum OemProtectionStatus
    {
        Succeed,
        OemFailed,
        OemNotFailed,
        RequiredPasswordNotPresented,
        Locked,
    }
}
