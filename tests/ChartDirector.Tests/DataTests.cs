using System;
using System.Data;
using System.Linq;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class DataTests
    {
        private const double NV = Chart.NoValue;

        private static void Same(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.True(Math.Abs(expected[i] - actual[i]) < 1e-7 || expected[i] == actual[i],
                    "item " + i + ": " + string.Join(",", actual));
        }

        private static double[] A(params double[] v)
        {
            return v;
        }

        [Fact]
        public void ArrayMathOperationsGiveHandWorkedResults()
        {
            Same(A(11, 22, 33, NV), new ArrayMath(A(1, 2, 3, NV)).add(A(10, 20, 30, 40)).result());
            Same(A(1, 3, 4), new ArrayMath(A(4, 8, 12)).sub(2).div(A(2, 2, 2)).sub(A(0, 0, 1)).result());
            Same(A(3, NV, 9), new ArrayMath(A(1, NV, 3)).mul(3).result());
            Same(A(1, 3, 6, 10), new ArrayMath(A(1, 2, 3, 4)).acc().result());
            Same(A(NV, 2, 3, 4), new ArrayMath(A(1, 3, 6, 10)).delta().result());
            Same(A(NV, NV, 5, 7), new ArrayMath(A(1, 3, 6, 10)).delta(2).result());
            Same(A(NV, 2, 2), new ArrayMath(A(2, 4, 8)).rate().result());
            Same(A(NV, 1, 2), new ArrayMath(A(1, 2, 3)).shift().result());
            Same(A(NV, 2, 4.5, 8), new ArrayMath(A(1, 3, 6, 10)).movAvg(2).result());
            Same(A(NV, NV, 6, 10), new ArrayMath(A(1, 3, 6, 10)).movMax(3).result());
            Same(A(2, 3, 5.5), new ArrayMath(A(2, 4, 8)).expAvg(0.5).result());
            Same(A(NV, 1, 1.5, 2), new ArrayMath(A(1, 3, 6, 10)).movStdDev(2).result());
            Same(A(NV, NV, 3, 3), new ArrayMath(A(5, 1, 3, 9)).movMed(3).result());
            Same(A(NV, NV, 1, -0.5), new ArrayMath(A(1, 3, 5, 1)).movCorr(3).result());
            Same(A(3, 0, 0, 2), new ArrayMath(A(3, -1, 0, 2)).selectGTZ().result());
            Same(A(NV, 5, 6, NV), new ArrayMath(A(4, 5, 6, 7)).selectLEZ(A(1, 0, -1, 2), NV).result());
            Same(A(NV, 99, 2), new ArrayMath(A(1, 0, 4)).financeDiv(A(0, 0, 2), 99).result());
            Same(A(3, 7, 5), new ArrayMath(A(0, 1, 2, 3, 4)).selectRegularSpacing(2).aggregate(A(1, 2, 3, 4, 5),
                Chart.AggregateSum));
            // labels of 0 / 0 join their group like NoValue
            Same(A(3, 12), new ArrayMath(A(1, 0, 2, 0, 0)).div(A(1, 0, 1, 0, 0)).aggregate(A(1, 2, 3, 4, 5),
                Chart.AggregateSum));
            Same(A(2, 3, 9), new ArrayMath(A(1, 2, 3, 9)).trim(1).result());

            ArrayMath s = new ArrayMath(A(4, NV, 1, 3, 2));
            Assert.Equal(10, s.sum());
            Assert.Equal(2.5, s.avg());
            Assert.Equal(2.5, s.med());
            Assert.Equal(1.75, s.percentile(25), 9);
            Assert.Equal(Math.Sqrt(1.25), s.stdDev(), 9);
            Assert.Equal(4, s.max());
            Assert.Equal(1, s.min());
            Assert.Equal(0, s.maxIndex());
            Assert.Equal(2, s.minIndex());

            // A local linear fit reproduces a straight line.
            double[] line = Enumerable.Range(0, 12).Select(i => 2.0 * i + 1).ToArray();
            Same(line, new ArrayMath(line).lowess(0.5, 2).result());
        }

        [Fact]
        public void RanSeriesIsDeterministicAndInRange()
        {
            double[] a = new RanSeries(3).getSeries(400, 10, 20);
            Assert.Equal(a, new RanSeries(3).getSeries(400, 10, 20));
            Assert.NotEqual(a, new RanSeries(4).getSeries(400, 10, 20));
            Assert.All(a, v => Assert.InRange(v, 10, 20));
            Assert.InRange(a.Average(), 14, 16);
            Assert.True(a.Distinct().Count() > 390);

            double[] walk = new RanSeries(5).getSeries2(200, 50, -3, 2, 45, 60);
            Assert.Equal(50, walk[0]);
            Assert.All(walk, v => Assert.InRange(v, 45, 60));
            for (int i = 1; i < walk.Length; ++i)
                if (walk[i] > 45 && walk[i] < 60)
                    Assert.InRange(walk[i] - walk[i - 1], -3, 2);

            double[] g = new RanSeries(6).getGaussianSeries(4000, 5, 2);
            ArrayMath gm = new ArrayMath(g);
            Assert.InRange(gm.avg(), 4.85, 5.15);
            Assert.InRange(gm.stdDev(), 1.85, 2.15);

            double[] surface = new RanSeries(7).get2DSeries(10, 8, -1, 3);
            Assert.Equal(80, surface.Length);
            Assert.Equal(-1, surface.Min(), 9);
            Assert.Equal(3, surface.Max(), 9);

            double start = Chart.chartTime(2024, 1, 5); // a Friday
            double[] days = new RanSeries(1).getDateSeries(6, start, 86400, true);
            Assert.Equal(new[] { 5, 8, 9, 10, 11, 12 }, days.Select(d => Chart.NTime(d).Day).ToArray());
            Same(A(start, start + 3600, start + 7200), new RanSeries(1).getDateSeries(3, start, 3600));
            DateTime[] months = new RanSeries(1).getDateSeries(3, new DateTime(2024, 1, 15), 86400 * 30);
            Assert.Equal(new[] { 1, 2, 3 }, months.Select(d => d.Month).ToArray());
            Assert.All(months, d => Assert.Equal(15, d.Day));
        }

        [Fact]
        public void RanTableColumnsAsSetUp()
        {
            RanTable t = new RanTable(9, 7, 10);
            t.setCol(0, 8, 5); // reversed bounds are swapped
            t.setCol(1, 100, -2, 2, 95, 105);
            t.setDateCol(2, Chart.chartTime(2024, 1, 1), 86400);
            t.setHLOCCols(3, 100, -5, 5);
            Assert.All(t.getCol(0), v => Assert.InRange(v, 5, 8));
            Assert.Equal(100, t.getCol(1)[0]);
            Assert.All(t.getCol(1), v => Assert.InRange(v, 95, 105));
            double[] hi = t.getCol(3), lo = t.getCol(4), op = t.getCol(5), cl = t.getCol(6);
            Assert.Equal(100, op[0]);
            for (int i = 0; i < 10; ++i)
                Assert.True(lo[i] <= Math.Min(op[i], cl[i]) && hi[i] >= Math.Max(op[i], cl[i]), "row " + i);
            Assert.Empty(t.getCol(7));

            RanTable u = new RanTable(9, 7, 10);
            u.setCol(0, 8, 5);
            Assert.Equal(t.getCol(0), u.getCol(0));

            double[] col0 = t.getCol(0);
            Assert.Equal(4, t.selectDate(2, Chart.chartTime(2024, 1, 3), Chart.chartTime(2024, 1, 6, 12, 0, 0)));
            Assert.Equal(Chart.chartTime(2024, 1, 3), t.getCol(2)[0]);
            Assert.Equal(col0.Skip(2).Take(4), t.getCol(0));
        }

        [Fact]
        public void FinanceSimulatorGivesConsistentBars()
        {
            FinanceSimulator f = new FinanceSimulator("MSFT", new DateTime(2024, 1, 1), new DateTime(2024, 3, 31), 86400);
            DateTime[] ts = f.getTimeStamps();
            Assert.Equal(65, ts.Length); // the weekdays of the first quarter of 2024
            Assert.All(ts, d => Assert.True(d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday));
            Assert.Equal(new DateTime(2024, 1, 1, 9, 30, 0), ts[0]);
            double[] hi = f.getHighData(), lo = f.getLowData(), op = f.getOpenData(), cl = f.getCloseData();
            Assert.Equal(ts.Length, hi.Length);
            for (int i = 0; i < ts.Length; ++i)
                Assert.True(lo[i] <= Math.Min(op[i], cl[i]) && hi[i] >= Math.Max(op[i], cl[i]), "bar " + i);
            Assert.All(f.getVolData(), v => Assert.InRange(v, 500000, 2500000));
            Assert.Equal(cl, new FinanceSimulator("MSFT", new DateTime(2024, 1, 1), new DateTime(2024, 3, 31), 86400)
                .getCloseData());

            DateTime[] m = new FinanceSimulator(1, new DateTime(2024, 1, 15), new DateTime(2024, 6, 30), 86400 * 30)
                .getTimeStamps();
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, m.Select(d => d.Month).ToArray());
            Assert.All(m, d => Assert.Equal(1, d.Day));
        }

        [Fact]
        public void DBTableReadsColumnsFromADataReader()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Value", typeof(double));
            dt.Columns.Add("Date", typeof(DateTime));
            dt.Rows.Add("a", 1.5, new DateTime(2024, 1, 2));
            dt.Rows.Add("b", DBNull.Value, new DateTime(2024, 2, 3, 4, 5, 6));
            dt.Rows.Add("c", -7, DBNull.Value);
            DBTable t;
            using (IDataReader r = dt.CreateDataReader())
                t = new DBTable(r);
            Assert.Equal(new[] { "a", "b", "c" }, t.getColAsString(0));
            Same(A(1.5, NV, -7), t.getCol(1));
            Assert.Equal(Chart.chartTime(2024, 2, 3, 4, 5, 6), t.getCol(2)[1]);
            Assert.Equal(NV, t.getCol(2)[2]);
            Assert.Equal(new DateTime(2024, 1, 2), t.getColAsDateTime(2)[0]);
        }
    }
}
