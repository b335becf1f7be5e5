namespace VSA
{
    public enum IdealColors
    {
        Red,
        Green,
        Blue
    }
}
