/*
 * An edge between two Vector3 points that records up to two adjacent faces and an index, plus
 * visited and mark fields left for callers to use.
 */
namespace ChartDirector.Internal
{
	internal class Segment
	{
		internal Vector3 start;
		internal Vector3 end;
		internal SurfacePolygon leftFace;
		internal SurfacePolygon rightFace;
		internal int index;
		internal bool visited;
		internal int mark;

		internal Segment(Vector3 startPoint, Vector3 endPoint, int segmentIndex)
		{
			start = startPoint;
			end = endPoint;
			leftFace = null;
			rightFace = null;
			index = segmentIndex;
			mark = 0;
		}

		internal void SetFace(SurfacePolygon face)
		{
			// The first face becomes leftFace, and every later call overwrites rightFace.
			if (leftFace == null)
			{
				leftFace = face;
				return;
			}
			rightFace = face;
		}

		internal Vector3 SharedPoint(Segment other)
		{
			// Endpoints are matched by reference, not by coordinates. Two segments that touch at
			// equal but separate Vector3 objects share no point, and null is returned.
			if ((object) start == (object) other.start || (object) start == (object) other.end)
			{
				return start;
			}
			if ((object) end == (object) other.start || (object) end == (object) other.end)
			{
				return end;
			}
			return null;
		}
	} // Segment
} // ChartDirector.Internal
