namespace ChartDirector.Internal
{
    ///<summary>Inner class to handle labels in Pie chart</summary>
    internal class PieTextResolver : TextSource
    {

        PieChart parent1;
        int sectorNo;

        internal PieTextResolver(PieChart A_0, int A_1)
        {
            parent1 = A_0;
            sectorNo = A_1;
        }

        internal override string ResolveText(string A_0, int A_1)
        {
            return parent1.GetSectorLabel(sectorNo, A_0, A_1);
        }
    }
}
