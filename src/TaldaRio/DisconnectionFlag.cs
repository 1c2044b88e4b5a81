namespace TaldaRio
{
    /// <summary>
    /// The options of TalsavikConnection.ForceDisconnect, one enum each so a call names every
    /// choice it makes.
    /// </summary>
    public static class DisconnectionFlag
    {
        /// <summary> Travel back to the login scene after disconnecting. </summary>
        public enum GoToLogin
        {
            False,
            True,
        }

        /// <summary> Drop the stored platform token, so the next start asks for a log in. </summary>
        public enum ClearToken
        {
            False,
            True,
        }

        /// <summary> Close only the SmartFox connection and keep the platform session. </summary>
        public enum SfsOnly
        {
            False,
            True,
        }
    }
}
