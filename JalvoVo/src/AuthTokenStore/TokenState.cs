namespace AuthTokenStore
{
    /// <summary>
    /// Step of an audited write that needs a signature: the token starts NotLogged, and the
    /// WriteAudit method moves it on until the write is Acknowledged.
    /// </summary>
    internal enum TokenState
    {
        NotLogged = 0,
        InitialState,
        PasswordState,
        RequiredState,
        AcknowledgedState,
    }

    internal partial class UserToken
    {
        /// <summary>A token that carries on another's login state (same id, user and step).</summary>
        private UserToken(UserToken other) : this(other.TokenId, other.StateId)
        {
            UserName = other.UserName;
            Password = other.Password;
        }
    }
}
