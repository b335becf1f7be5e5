namespace VSA
{
    /// <summary>
    /// Which side of the background counts as contrast. ContrastHighLow, brighter or darker, is
    /// first, so it is what an analyzer uses unless set otherwise.
    /// </summary>
    public enum ContrastTest
    {
        ContrastHighLow,
        ContrastHigh,
        ContrastLow
    }
}
