namespace Evnelio.PostProcess
{
    /// <summary>
    /// Base of a full-screen pass drawn after the scene. GameplayScreen keeps a list of them, but
    /// none is made, so its DrawPostProcess draws nothing.
    /// </summary>
    class BasePostProcess
    {
    }
}
