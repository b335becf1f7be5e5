// Stand-in for the StatDescriptive library (descriptive statistics), which is no package here.
// It holds only what ScratchAnalyzer calls: the mean of the data.
namespace StatDescriptive
{
    public class Descriptive
    {
        private readonly double[] _data;
        public DescriptiveResult Result;

        public Descriptive(double[] data)
        {
            _data = data;
        }

        public void Analyze()
        {
            double sum = 0;
            foreach (double value in _data)
            {
                sum += value;
            }
            Result = new DescriptiveResult { Mean = sum / _data.Length };
        }
    }

    public class DescriptiveResult
    {
        public double Mean;
    }
}
