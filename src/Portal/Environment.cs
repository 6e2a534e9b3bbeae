namespace WeldeRia.MK.Portal
{
    /// <summary>
    /// The portal environment that a login talks to.
    /// </summary>
    public enum Environment
    {
        /// <summary>
        /// The production portal, at MK_PORTAL_PRODUCTION.
        /// </summary>
        Production = 0,

        /// <summary>
        /// The test portal, at MK_PORTAL_TEST.
        /// </summary>
        Test = 1
    }
}
