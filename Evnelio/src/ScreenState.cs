namespace Evnelio
{
    #region Enumarations
    /// <summary>
    /// Enum describes the screen transition state.
    /// </summary>
    public enum ScreenState
    {
        /// <summary>
        /// A screen moves TransitionOn to Active to TransitionOff; Hidden is for screens that are
        /// not on view.
        /// </summary>
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
    #endregion
}
