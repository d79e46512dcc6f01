/*
 * A mutable 3×3 matrix of doubles, with row-major fields m<row><col>. Multiply and the rotate,
 * scale, invert and transpose helpers change this instance in place and return it, so calls chain.
 * To keep the original, copy it first with the Matrix3(Matrix3) constructor. TransformVector
 * applies the matrix to a column vector.
 */
namespace ChartDirector.Internal
{
	internal class Matrix3
	{
		private double m00;
		private double m01;
		private double m02;
		private double m10;
		private double m11;
		private double m12;
		private double m20;
		private double m21;
		private double m22;

		internal Matrix3(double a00, double a01, double a02, double a10, double a11, double a12, double a20, double a21, double a22)
		{
			Set(a00, a01, a02, a10, a11, a12, a20, a21, a22);
		}

		internal Matrix3(Matrix3 other)
		{
			Set(other.m00, other.m01, other.m02, other.m10, other.m11, other.m12, other.m20, other.m21, other.m22);
		}

		/// <summary>
		/// The parameterless constructor yields the identity matrix.
		/// </summary>
		internal Matrix3()
		{
			Set(1, 0, 0, 0, 1, 0, 0, 0, 1);
		}

		private void Set(double a00, double a01, double a02, double a10, double a11, double a12, double a20, double a21, double a22)
		{
			m00 = a00;
			m01 = a01;
			m02 = a02;
			m10 = a10;
			m11 = a11;
			m12 = a12;
			m20 = a20;
			m21 = a21;
			m22 = a22;
		}

		/// <summary>
		/// Right-multiplies, so this becomes this × A. All nine products are computed before any
		/// field is written, because each one reads the old values. Because of this order,
		/// m.RotateX(a).RotateY(b) gives M·Rx·Ry, so a transformed vector is rotated about Y first.
		/// </summary>
		internal Matrix3 Multiply(double a00, double a01, double a02, double a10, double a11, double a12, double a20, double a21, double a22)
		{
			double r00 = m00 * a00 + m01 * a10 + m02 * a20;
			double r01 = m00 * a01 + m01 * a11 + m02 * a21;
			double r02 = m00 * a02 + m01 * a12 + m02 * a22;
			double r10 = m10 * a00 + m11 * a10 + m12 * a20;
			double r11 = m10 * a01 + m11 * a11 + m12 * a21;
			double r12 = m10 * a02 + m11 * a12 + m12 * a22;
			double r20 = m20 * a00 + m21 * a10 + m22 * a20;
			double r21 = m20 * a01 + m21 * a11 + m22 * a21;
			double r22 = m20 * a02 + m21 * a12 + m22 * a22;
			m00 = r00;
			m01 = r01;
			m02 = r02;
			m10 = r10;
			m11 = r11;
			m12 = r12;
			m20 = r20;
			m21 = r21;
			m22 = r22;
			return this;
		}

		internal Matrix3 Multiply(Matrix3 other)
		{
			return Multiply(other.m00, other.m01, other.m02, other.m10, other.m11, other.m12, other.m20, other.m21, other.m22);
		}

		internal Matrix3 RotateX(double angle)
		{
			double cos = System.Math.Cos(angle);
			double sin = System.Math.Sin(angle);
			// Angles are in radians, as System.Math.Cos and Sin take them; RotateY and RotateZ
			// follow the same pattern for their axes.
			return Multiply(1, 0, 0, 0, cos, sin, 0, -sin, cos);
		}

		internal Matrix3 RotateY(double angle)
		{
			double cos = System.Math.Cos(angle);
			double sin = System.Math.Sin(angle);
			return Multiply(cos, 0, -sin, 0, 1, 0, sin, 0, cos);
		}

		internal Matrix3 RotateZ(double angle)
		{
			double cos = System.Math.Cos(angle);
			double sin = System.Math.Sin(angle);
			return Multiply(cos, sin, 0, -sin, cos, 0, 0, 0, 1);
		}

		internal Matrix3 Scale(double sx, double sy, double sz)
		{
			return Multiply(sx, 0, 0, 0, sy, 0, 0, 0, sz);
		}

		internal Matrix3 Invert()
		{
			// The cofactors are formed from the current values before det is taken. A determinant
			// of exactly 0 leaves the matrix unchanged, with no error raised.
			double c00 = m11 * m22 - m12 * m21;
			double c01 = m02 * m21 - m01 * m22;
			double c02 = m01 * m12 - m02 * m11;
			double c10 = m12 * m20 - m10 * m22;
			double c11 = m00 * m22 - m02 * m20;
			double c12 = m02 * m10 - m00 * m12;
			double c20 = m10 * m21 - m11 * m20;
			double c21 = m01 * m20 - m00 * m21;
			double c22 = m00 * m11 - m01 * m10;
			double det = Determinant();
			if (0 != det)
			{
				m00 = c00 / det;
				m01 = c01 / det;
				m02 = c02 / det;
				m10 = c10 / det;
				m11 = c11 / det;
				m12 = c12 / det;
				m20 = c20 / det;
				m21 = c21 / det;
				m22 = c22 / det;
			}
			return this;
		}

		/// <summary>
		/// Swaps the three off-diagonal pairs in place.
		/// </summary>
		internal Matrix3 Transpose()
		{
			double temp = m10;
			m10 = m01;
			m01 = temp;
			temp = m20;
			m20 = m02;
			m02 = temp;
			temp = m12;
			m12 = m21;
			m21 = temp;
			return this;
		}

		internal double Determinant()
		{
			return m00 * m11 * m22 + m01 * m12 * m20 + m02 * m10 * m21 - m00 * m12 * m21 - m01 * m10 * m22 - m02 * m11 * m20;
		}

		internal Vector3 TransformVector(Vector3 v)
		{
			// x and y go into locals because the Z line still reads the old v.X and v.Y. v itself
			// is updated and returned.
			double x = m00 * v.X + m01 * v.Y + m02 * v.Z;
			double y = m10 * v.X + m11 * v.Y + m12 * v.Z;
			v.Z = m20 * v.X + m21 * v.Y + m22 * v.Z;
			v.X = x;
			v.Y = y;
			return v;
		}
	} // Matrix3
} // ChartDirector.Internal
