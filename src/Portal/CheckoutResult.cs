namespace WeldeRia.MK.Portal
{
    /// <summary>
    /// The outcome of a company archive checkout.
    /// </summary>
    public enum CheckoutResult
    {
        /// <summary>
        /// The archive was written and its lock is held by this user.
        /// </summary>
        Success,

        /// <summary>
        /// The portal forbids this user the archive.
        /// </summary>
        Forbidden,

        /// <summary>
        /// Another user holds the archive's lock.
        /// </summary>
        Locked,

        /// <summary>
        /// The portal holds no archive.
        /// </summary>
        Error
    }
}
