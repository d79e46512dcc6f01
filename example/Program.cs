using System;
using ChartDirector;

// Makes a bar chart with a line through the public API and writes it to the file named by the argument
// (its extension picks the format: .png, .gif, .jpg, .bmp, .svg, .pdf ...).
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe chart.png");
            return 1;
        }

        double[] revenue = { 42, 55, 38, 71, 64, 80 };
        double[] target = { 45, 50, 55, 60, 65, 70 };
        string[] months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun" };

        XYChart c = new XYChart(600, 360);
        c.addTitle("Revenue by month", "Arial Bold", 14);
        c.setPlotArea(60, 50, 500, 260, 0xffffff, -1, 0xcccccc, 0xcccccc, 0xcccccc);
        c.addLegend(60, 28, false, "Arial", 9).setBackground(Chart.Transparent);
        c.addBarLayer(revenue, 0x3366cc, "Revenue");
        c.addLineLayer(target, 0xdd4444, "Target").setLineWidth(2);
        c.xAxis().setLabels(months);
        c.yAxis().setTitle("USD (thousands)");

        if (!c.makeChart(args[0]))
        {
            Console.Error.WriteLine("could not write " + args[0]);
            return 1;
        }
        Console.WriteLine("wrote " + args[0]);
        return 0;
    }
}
