using System;
using System.Collections.Generic;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;

namespace MyApp.Views.Graphs
{
    // The cursor and tuning steps of the graph pages whose tune handlers were missing (AirTemp, CruiseTiming, WaterTemp),
    // as the other graph pages do them: the cursor is a vertical line series over the point being tuned.
    static class GraphTuning
    {
        // Moves the cursor by step points along the curve; stops at the ends.
        public static bool MoveCursor(XamDataChart chart, int curve, int cursor, NumericYAxis yAxis, int step)
        {
            List<ChartDataPoint> points = (List<ChartDataPoint>)chart.Series[curve].ItemsSource;
            List<ChartDataPoint> cursorPoints = (List<ChartDataPoint>)chart.Series[cursor].ItemsSource;
            int index = points.IndexOf(points.Find(p => p.X == cursorPoints[0].X)) + step;
            if (index < 0 || index >= points.Count)
                return false;
            chart.Series[cursor].ItemsSource = new List<ChartDataPoint>
            {
                new ChartDataPoint(points[index].X, yAxis.MinimumValue),
                new ChartDataPoint(points[index].X, yAxis.MaximumValue)
            };
            return true;
        }

        // Up (+) or down (-) by the tuning mode, within the axis: 0 the cursor's point, 1 all, 2 all left of it, 3 all right
        // of it, 4 all to the cursor's value.
        public static void Tune(XamDataChart chart, int curve, int cursor, int mode, NumericYAxis yAxis, double step)
        {
            List<ChartDataPoint> points = (List<ChartDataPoint>)chart.Series[curve].ItemsSource;
            double cursorX = ((List<ChartDataPoint>)chart.Series[cursor].ItemsSource)[0].X;
            ChartDataPoint cursorPoint = points.Find(p => p.X == cursorX);

            foreach (ChartDataPoint point in points)
            {
                if (mode == 4)
                {
                    if (cursorPoint != null) point.Y = cursorPoint.Y;
                }
                else if (mode == 1 || (mode == 0 && point == cursorPoint) || (mode == 2 && point.X <= cursorX) || (mode == 3 && point.X >= cursorX))
                {
                    point.Y = Math.Min(Math.Max(point.Y + step, yAxis.MinimumValue), yAxis.MaximumValue);
                }
            }
            chart.Series[curve].ItemsSource = points;
        }
    }
}
