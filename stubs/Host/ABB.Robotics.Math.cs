// Stand-in for the host program's API: vectors, rigid transforms and measuring units.
using System;
using System.Globalization;

namespace ABB.Robotics.Math
{
	public struct Vector3
	{
		public double x;
		public double y;
		public double z;

		public Vector3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 ZeroVector => new Vector3(0, 0, 0);
		public static Vector3 ZVector => new Vector3(0, 0, 1);

		public double this[int index]
		{
			get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } }
			set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
		}

		public double Length => System.Math.Sqrt(x * x + y * y + z * z);

		public bool AlmostEquals(Vector3 other) => AlmostEquals(other, 1e-6);
		public bool AlmostEquals(Vector3 other, double tolerance) =>
			System.Math.Abs(x - other.x) <= tolerance && System.Math.Abs(y - other.y) <= tolerance && System.Math.Abs(z - other.z) <= tolerance;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.x * s, a.y * s, a.z * s);
		public static Vector3 operator *(double s, Vector3 a) => a * s;

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2}]", x, y, z);
	}

	public struct Vector4
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public Vector4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", x, y, z, w);
	}

	/// <summary>3×3 matrix stored by columns (a rotation).</summary>
	public struct Matrix3
	{
		public Vector3 x;
		public Vector3 y;
		public Vector3 z;

		public Matrix3(Vector3 x, Vector3 y, Vector3 z) { this.x = x; this.y = y; this.z = z; }

		public static Matrix3 Identity => new Matrix3(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));
	}

	/// <summary>Unit quaternion q1 + q2·i + q3·j + q4·k (q1 is the scalar part).</summary>
	public struct Quaternion
	{
		public double q1;
		public double q2;
		public double q3;
		public double q4;

		public Quaternion(double q1, double q2, double q3, double q4) { this.q1 = q1; this.q2 = q2; this.q3 = q3; this.q4 = q4; }

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", q1, q2, q3, q4);
	}

	/// <summary>
	/// Homogeneous transform stored by columns: x, y, z are the rotated axes (w = 0) and t the
	/// translation (w = 1).
	/// </summary>
	public struct Matrix4
	{
		public Vector4 x;
		public Vector4 y;
		public Vector4 z;
		public Vector4 t;

		public static Matrix4 Identity => new Matrix4(Vector3.ZeroVector);

		public Matrix4(Vector3 translation)
		{
			x = new Vector4(1, 0, 0, 0);
			y = new Vector4(0, 1, 0, 0);
			z = new Vector4(0, 0, 1, 0);
			t = new Vector4(translation.x, translation.y, translation.z, 1);
		}

		/// <summary>Translation and rotation given as Euler angles ZYX (rotation about x, y, z in radians).</summary>
		public Matrix4(Vector3 translation, Vector3 eulerZYX) : this(translation)
		{
			EulerZYX = eulerZYX;
		}

		public Matrix4(Vector3 translation, Quaternion rotation) : this(translation)
		{
			Quaternion = rotation;
		}

		public Matrix4(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 translation)
		{
			x = new Vector4(xAxis.x, xAxis.y, xAxis.z, 0);
			y = new Vector4(yAxis.x, yAxis.y, yAxis.z, 0);
			z = new Vector4(zAxis.x, zAxis.y, zAxis.z, 0);
			t = new Vector4(translation.x, translation.y, translation.z, 1);
		}

		double this[int row, int col]
		{
			get
			{
				Vector4 c = col == 0 ? x : col == 1 ? y : col == 2 ? z : t;
				return row == 0 ? c.x : row == 1 ? c.y : row == 2 ? c.z : c.w;
			}
		}

		/// <summary>The rotation part.</summary>
		public Matrix3 UpperLeft
		{
			get => new Matrix3(new Vector3(x.x, x.y, x.z), new Vector3(y.x, y.y, y.z), new Vector3(z.x, z.y, z.z));
			set
			{
				x = new Vector4(value.x.x, value.x.y, value.x.z, x.w);
				y = new Vector4(value.y.x, value.y.y, value.y.z, y.w);
				z = new Vector4(value.z.x, value.z.y, value.z.z, z.w);
			}
		}

		public Vector3 Translation
		{
			get => new Vector3(t.x, t.y, t.z);
			set { t.x = value.x; t.y = value.y; t.z = value.z; }
		}

		/// <summary>Rotation as Euler angles ZYX: R = Rz(v.z)·Ry(v.y)·Rx(v.x).</summary>
		public Vector3 EulerZYX
		{
			get
			{
				double ry = System.Math.Asin(System.Math.Max(-1.0, System.Math.Min(1.0, -x.z)));
				double rx, rz;
				if (System.Math.Abs(System.Math.Cos(ry)) > 1e-9)
				{
					rx = System.Math.Atan2(y.z, z.z);
					rz = System.Math.Atan2(x.y, x.x);
				}
				else
				{
					rx = 0;
					rz = System.Math.Atan2(-y.x, y.y);
				}
				return new Vector3(rx, ry, rz);
			}
			set
			{
				double ca = System.Math.Cos(value.x), sa = System.Math.Sin(value.x);
				double cb = System.Math.Cos(value.y), sb = System.Math.Sin(value.y);
				double cc = System.Math.Cos(value.z), sc = System.Math.Sin(value.z);
				x = new Vector4(cc * cb, sc * cb, -sb, 0);
				y = new Vector4(cc * sb * sa - sc * ca, sc * sb * sa + cc * ca, cb * sa, 0);
				z = new Vector4(cc * sb * ca + sc * sa, sc * sb * ca - cc * sa, cb * ca, 0);
			}
		}

		public Quaternion Quaternion
		{
			get
			{
				double tr = x.x + y.y + z.z;
				double q1, q2, q3, q4;
				if (tr > 0)
				{
					double s = System.Math.Sqrt(tr + 1.0) * 2;
					q1 = 0.25 * s; q2 = (y.z - z.y) / s; q3 = (z.x - x.z) / s; q4 = (x.y - y.x) / s;
				}
				else if (x.x > y.y && x.x > z.z)
				{
					double s = System.Math.Sqrt(1.0 + x.x - y.y - z.z) * 2;
					q1 = (y.z - z.y) / s; q2 = 0.25 * s; q3 = (y.x + x.y) / s; q4 = (z.x + x.z) / s;
				}
				else if (y.y > z.z)
				{
					double s = System.Math.Sqrt(1.0 + y.y - x.x - z.z) * 2;
					q1 = (z.x - x.z) / s; q2 = (y.x + x.y) / s; q3 = 0.25 * s; q4 = (z.y + y.z) / s;
				}
				else
				{
					double s = System.Math.Sqrt(1.0 + z.z - x.x - y.y) * 2;
					q1 = (x.y - y.x) / s; q2 = (z.x + x.z) / s; q3 = (z.y + y.z) / s; q4 = 0.25 * s;
				}
				return new Quaternion(q1, q2, q3, q4);
			}
			set
			{
				double n = System.Math.Sqrt(value.q1 * value.q1 + value.q2 * value.q2 + value.q3 * value.q3 + value.q4 * value.q4);
				if (n == 0) n = 1;
				double w = value.q1 / n, a = value.q2 / n, b = value.q3 / n, c = value.q4 / n;
				x = new Vector4(1 - 2 * (b * b + c * c), 2 * (a * b + w * c), 2 * (a * c - w * b), 0);
				y = new Vector4(2 * (a * b - w * c), 1 - 2 * (a * a + c * c), 2 * (b * c + w * a), 0);
				z = new Vector4(2 * (a * c + w * b), 2 * (b * c - w * a), 1 - 2 * (a * a + b * b), 0);
			}
		}

		public void Translate(double dx, double dy, double dz)
		{
			t.x += dx; t.y += dy; t.z += dz;
		}

		/// <summary>Rotates the frame by the angle (radians) about the axis through its origin, in the frame's own coordinates.</summary>
		public void Rotate(Vector3 axis, double angle)
		{
			double n = axis.Length;
			double ux = axis.x / n, uy = axis.y / n, uz = axis.z / n;
			double c = System.Math.Cos(angle), s = System.Math.Sin(angle), v = 1 - c;
			var r = new Matrix4(
				new Vector3(c + ux * ux * v, uy * ux * v + uz * s, uz * ux * v - uy * s),
				new Vector3(ux * uy * v - uz * s, c + uy * uy * v, uz * uy * v + ux * s),
				new Vector3(ux * uz * v + uy * s, uy * uz * v - ux * s, c + uz * uz * v),
				Vector3.ZeroVector);
			Vector3 tr = Translation;
			this = this * r;
			Translation = tr;
		}

		/// <summary>Inverse of a rigid transform: transposed rotation and back-rotated negative translation.</summary>
		public Matrix4 Inverse()
		{
			var r = new Matrix4(
				new Vector3(x.x, y.x, z.x),
				new Vector3(x.y, y.y, z.y),
				new Vector3(x.z, y.z, z.z),
				Vector3.ZeroVector);
			r.t.x = -(x.x * t.x + x.y * t.y + x.z * t.z);
			r.t.y = -(y.x * t.x + y.y * t.y + y.z * t.z);
			r.t.z = -(z.x * t.x + z.y * t.y + z.z * t.z);
			return r;
		}

		/// <summary>
		/// This stub gives the same rigid inverse as InvertRigid, which is right only when the
		/// rotation part is orthonormal, whereas RobotStudio's Matrix4.Invert inverts a general
		/// matrix.
		/// </summary>
		public void Invert() { this = Inverse(); }

		public void InvertRigid() { this = Inverse(); }

		/// <summary>Re-orthonormalises the rotation part (Gram-Schmidt on x, then y; z = x × y) and returns the result.</summary>
		public Matrix4 CleanRigid()
		{
			Vector3 ax = Normalize(new Vector3(x.x, x.y, x.z));
			Vector3 ay = new Vector3(y.x, y.y, y.z);
			ay = Normalize(ay - ax * Dot(ax, ay));
			Vector3 az = new Vector3(ax.y * ay.z - ax.z * ay.y, ax.z * ay.x - ax.x * ay.z, ax.x * ay.y - ax.y * ay.x);
			this = new Matrix4(ax, ay, az, Translation);
			return this;
		}

		/// <summary>The pose as the controller's pose type: translation in mm, rotation as quaternion.</summary>
		public ABB.Robotics.RobotStudio.Stations.RobTypePose ConvertPose()
		{
			var pose = new ABB.Robotics.RobotStudio.Stations.RobTypePose();
			pose.trans.x = (float)(t.x * 1000);
			pose.trans.y = (float)(t.y * 1000);
			pose.trans.z = (float)(t.z * 1000);
			Quaternion q = Quaternion;
			pose.rot.q1 = (float)q.q1;
			pose.rot.q2 = (float)q.q2;
			pose.rot.q3 = (float)q.q3;
			pose.rot.q4 = (float)q.q4;
			return pose;
		}

		public bool AlmostEquals(Matrix4 other) => AlmostEquals(other, 1e-6);

		public bool AlmostEquals(Matrix4 other, double tolerance)
		{
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					if (System.Math.Abs(this[r, c] - other[r, c]) > tolerance)
						return false;
			return true;
		}

		public static Matrix4 operator *(Matrix4 a, Matrix4 b) =>
			new Matrix4 { x = a.Mul(b.x), y = a.Mul(b.y), z = a.Mul(b.z), t = a.Mul(b.t) };

		public static Vector3 operator *(Matrix4 a, Vector3 p)
		{
			Vector4 r = a.Mul(new Vector4(p.x, p.y, p.z, 1));
			return new Vector3(r.x, r.y, r.z);
		}

		Vector4 Mul(Vector4 v) => new Vector4(
			x.x * v.x + y.x * v.y + z.x * v.z + t.x * v.w,
			x.y * v.x + y.y * v.y + z.y * v.z + t.y * v.w,
			x.z * v.x + y.z * v.y + z.z * v.z + t.z * v.w,
			x.w * v.x + y.w * v.y + z.w * v.z + t.w * v.w);

		static double Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

		static Vector3 Normalize(Vector3 v)
		{
			double n = v.Length;
			return n == 0 ? v : v * (1.0 / n);
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} {1}", Translation, EulerZYX);
	}

	/// <summary>A display unit of a quantity: SI value × Factor gives the shown value.</summary>
	public class MeasuringUnit
	{
		public MeasuringUnit(string displayName, double factor, int displayDecimals)
		{
			DisplayName = displayName;
			Factor = factor;
			DisplayDecimals = displayDecimals;
		}

		public string DisplayName { get; set; }
		public double Factor { get; set; }
		public int DisplayDecimals { get; set; }

		public string ConvertFromSIToDisplayString(double value) =>
			System.Math.Round(value * Factor, DisplayDecimals).ToString("F" + DisplayDecimals, CultureInfo.CurrentCulture);
	}

	public static class NamingManager
	{
		/// <summary>The base name if no object of the type directly in the container has it, else the base name with the lowest free "_n" suffix.</summary>
		public static string GetUniqueNameFromBaseName(string baseName, Type type, ABB.Robotics.RobotStudio.ProjectObject container) =>
			GetUniqueNameFromBaseName(baseName, type, container, false);

		/// <summary>As above; with searchRecursively the names of all objects below the container count.</summary>
		public static string GetUniqueNameFromBaseName(string baseName, Type type, ABB.Robotics.RobotStudio.ProjectObject container, bool searchRecursively)
		{
			var used = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (container != null)
				foreach (var o in searchRecursively ? container.Descendants() : container.Children)
					if (type == null || type.IsInstanceOfType(o))
						used.Add(o.Name ?? string.Empty);
			if (!used.Contains(baseName))
				return baseName;
			for (int i = 1; ; i++)
			{
				string name = baseName + "_" + i.ToString(CultureInfo.InvariantCulture);
				if (!used.Contains(name))
					return name;
			}
		}
	}
}
