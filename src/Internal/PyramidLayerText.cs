namespace ChartDirector.Internal
{
    ///<summary>The text of a pyramid layer, such as its legend key</summary>
    internal class PyramidLayerText : TextSource
    {
        private PyramidChart chart;
        private int layerNo;

        internal PyramidLayerText(PyramidChart chart, int layerNo)
        {
            this.chart = chart;
            this.layerNo = layerNo;
        }

        internal override string ResolveText(string template, int mode)
        {
            return chart.FormatDataLabel(layerNo, template, mode);
        }
    }
}
