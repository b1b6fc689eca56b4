namespace MyApp.Models
{
    /// <summary>
    /// One point of a chart series (bound through XMemberPath="X" and YMemberPath="Y").
    /// </summary>
    public class ChartDataPoint
    {
        public ChartDataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// These are plain auto-properties, so setting X or Y raises no change notification.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
    }
}
