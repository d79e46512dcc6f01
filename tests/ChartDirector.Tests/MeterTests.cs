using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class MeterTests
    {
        const int White = 0xffffff;

        // Angular meter centred at (150, 150), radius 100, scale 0..100 over -135..135 degrees
        // (0 degrees points up, angles grow clockwise): value v lies at angle -135 + 2.7 v.
        static Point Polar(double v, double r)
        {
            double a = (-135 + 2.7 * v) * Math.PI / 180;
            return new Point((int)Math.Round(150 + r * Math.Sin(a)), (int)Math.Round(150 - r * Math.Cos(a)));
        }

        [Fact]
        public void AngularMeter_PointerZonesAndRing()
        {
            AngularMeter m = new AngularMeter(300, 300, White);
            m.setMeter(150, 150, 100, -135, 135);
            m.setScale(0, 100, 10);
            m.addRing(104, 110, 0x888888);
            m.addZone(0, 30, 0x00cc00);     // band between radius 90 and 100 (major tick length -10)
            m.addZone(70, 100, 0xcc0000);
            m.addPointer(60, 0x0000ff);
            Bitmap b = Render.Png(m);
            Assert.True(Render.Near(b, Polar(15, 95), 0x00cc00));
            Assert.True(Render.Near(b, Polar(85, 95), 0xcc0000));
            Assert.True(Render.Near(b, Polar(45, 95), White));
            Assert.True(Render.Near(b, Polar(15, 60), White));
            Assert.True(Render.Near(b, Polar(45, 107), 0x888888));
            Assert.True(Render.Near(b, Polar(60, 40), 0x0000ff));
            Assert.True(Render.Near(b, Polar(60, 80), 0x0000ff));
            Assert.True(Render.Near(b, Polar(40, 40), White));
            Assert.True(Render.Near(b, Polar(60, 120), White)); // the pointer ends at the radius
        }

        [Fact]
        public void AngularMeter_CircularScaleOmitsTheEndTick()
        {
            AngularMeter round = new AngularMeter(200, 200);
            round.setMeter(100, 100, 80, 0, 360);
            round.setScale(0, 100, 25);
            Assert.Equal(new double[] { 0, 25, 50, 75 }, round.getTicks());

            AngularMeter half = new AngularMeter(200, 200);
            half.setMeter(100, 100, 80, -90, 90);
            half.setScale(0, 100, 25, 12.5);
            Assert.Equal(new double[] { 0, 12.5, 25, 37.5, 50, 62.5, 75, 87.5, 100 }, half.getTicks());
            Assert.Equal("-", half.getLabel(12.5));
            Assert.Equal(90, half.getCoor(100));

            half.setScale(0, 100, new[] { "L", "M", "H" });
            Assert.Equal(new double[] { 0, 50, 100 }, half.getTicks());
            Assert.Equal(0, half.getCoor(50));
        }

        [Fact]
        public void LinearMeter_HorizontalZonesAndPointer()
        {
            // Scale at the top, meter (20, 30) 200 x 20, 0..100: value v at x = 20 + 2 v.
            LinearMeter m = new LinearMeter(260, 90, White);
            m.setMeter(20, 30, 200, 20, Chart.Top);
            m.setScale(0, 100, 10);
            m.addZone(0, 50, 0x00cc00);
            m.addZone(50, 100, 0xcc0000);
            m.addPointer(65, 0x0000ff);
            Bitmap b = Render.Png(m);
            Assert.True(Render.Near(b, 70, 40, 0x00cc00));
            Assert.True(Render.Near(b, 190, 40, 0xcc0000));
            Assert.True(Render.Near(b, 150, 53, 0x0000ff)); // pointer reaches below the meter
            Assert.True(Render.Near(b, 160, 53, White));
        }

        [Fact]
        public void LinearMeter_VerticalBarGrowsUpwards()
        {
            // Default left scale, meter (30, 20) 20 x 200, 0..100: value v at y = 220 - 2 v.
            LinearMeter m = new LinearMeter(120, 260, White);
            m.setMeter(30, 20, 20, 200);
            m.setScale(0, 100, 10);
            m.addBar(0, 40, 0xff0000);
            Bitmap b = Render.Png(m);
            Assert.True(Render.Near(b, 40, 190, 0xff0000));
            Assert.True(Render.Near(b, 40, 150, 0xff0000));
            Assert.True(Render.Near(b, 40, 130, White));
            Assert.True(Render.Near(b, 40, 50, White));
        }
    }
}
