/*
 * A LineLayer subtype that adds no members or behaviour of its own.
 */
namespace ChartDirector
{
    public class ScatterLayer : LineLayer
    {
        public ScatterLayer()
        {
        }
    }
}
