namespace VSA
{
    /// <summary>
    /// How a pixel's difference from the background is judged. Simple, the plain comparison, is
    /// first, so it is what an analyzer uses unless set otherwise.
    /// </summary>
    public enum ContrastMethod
    {
        Simple,
        Weber
    }
}
