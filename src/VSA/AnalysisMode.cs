/*
 * Lists analysis modes as explicit int values, with None as the zero default.
 */
namespace VSA
{
    public enum AnalysisMode: int
    {
        None = 0,
        Standard = 1,
        Relaxed = 2,
        ScratchContrastProportion = 3,
        Ford5FingerLength = 4,
        MarContrastProportion = 5,
        MarBarrel = 6
    }
}
