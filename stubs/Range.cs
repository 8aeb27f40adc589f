// Stand-in for DynamicDataDisplay's Range<T>, which no registry here serves: only what src/ uses.
namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public struct Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }

        public T Max { get; set; }
    }
}
