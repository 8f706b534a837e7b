namespace MainToolbarModule.Logic
{
    /// <summary>
    /// How the client signs in. A reply without a login method reads as the first member, the
    /// licence-server login with e-mail and password.
    /// </summary>
    public enum LoginMethod
    {
        eServer,
        eAzure
    }
}
