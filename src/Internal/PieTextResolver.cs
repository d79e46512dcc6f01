/*
 * Formats text for one pie sector, whose chart and index are fixed at construction, by passing the
 * template and mode to that chart's sector label formatter.
 */
namespace ChartDirector.Internal
{
    ///<summary>Inner class to handle labels in Pie chart</summary>
    internal class PieTextResolver : TextSource
    {

        PieChart parent1;
        int sectorNo;

        internal PieTextResolver(PieChart pieChart, int sectorIndex)
        {
            parent1 = pieChart;
            sectorNo = sectorIndex;
        }

        internal override string ResolveText(string template, int mode)
        {
            return parent1.GetSectorLabel(sectorNo, template, mode);
        }
    }
}
