/*
 * Pairs one contour collection with the lower and upper level of its band.
 */
using LidarWare.Controls.WPF;

namespace PMTPointSourceIdentification
{
    public class IdentificationResult
    {
        public double MinLevel { get; set; }

        public double MaxLevel { get; set; }

        public ContourCollection Collection { get; set; }
    }
}
