// Stand-in for the office program's geometry (Brimeto.Vce.Geometry). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;

namespace Brimeto.Vce.Geometry
{
    /// <summary>The side of a line, with the same values 0..9 as VCLSide.</summary>
    public enum Side
    {
        On = 0,
        Left = 1,
        Right = 2,
    }

    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3D(Point3D point)
        {
            X = point.X;
            Y = point.Y;
            Z = point.Z;
        }

        public Point3D(Vector3D vector)
        {
            X = vector.X;
            Y = vector.Y;
            Z = vector.Z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>X, Y and Z are all set.</summary>
        public bool Is3D => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        /// <summary>X and Y are set, Z is not.</summary>
        public bool Is2D => !double.IsNaN(X) && !double.IsNaN(Y) && double.IsNaN(Z);

        /// <summary>Only Z is set.</summary>
        public bool Is1D => !double.IsNaN(Z) && (double.IsNaN(X) || double.IsNaN(Y));

        public static Vector3D operator -(Point3D a, Point3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }

    public struct Vector3D
    {
        public static readonly Vector3D Zero = new Vector3D(0.0, 0.0, 0.0);

        public static readonly Vector3D Invalid = new Vector3D(double.NaN, double.NaN, double.NaN);

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public bool IsValid => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public double Magnitude => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public double Length2D => System.Math.Sqrt(X * X + Y * Y);

        /// <summary>The unit vector of the same direction.</summary>
        public Vector3D Direction
        {
            get
            {
                double length = Magnitude;
                return new Vector3D(X / length, Y / length, Z / length);
            }
        }

        /// <summary>Scales this vector to unit length.</summary>
        public void Normalize()
        {
            double length = Magnitude;
            X /= length;
            Y /= length;
            Z /= length;
        }

        /// <summary>Drops the Z part of this vector.</summary>
        public void To2D()
        {
            Z = 0.0;
        }

        /// <summary>
        /// The plan angle (radians, in (-π, π]) that turns <paramref name="from"/> onto <paramref name="to"/>,
        /// positive clockwise with X to the right and Y up.
        /// </summary>
        public static double DeflectionAngle(Vector3D from, Vector3D to)
        {
            double cross = from.Y * to.X - from.X * to.Y;
            double dot = from.X * to.X + from.Y * to.Y;
            return System.Math.Atan2(cross, dot);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>The dot product.</summary>
        public static double operator *(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3D operator *(double factor, Vector3D v)
        {
            return new Vector3D(factor * v.X, factor * v.Y, factor * v.Z);
        }

        public static Vector3D operator *(Vector3D v, double factor)
        {
            return new Vector3D(factor * v.X, factor * v.Y, factor * v.Z);
        }
    }

    /// <summary>
    /// A rotation given as a bivector: the components are the rotation angles (radians) in the
    /// YZ, ZX and XY planes, i.e. a rotation vector about the X, Y and Z axes whose length is the angle.
    /// </summary>
    public struct BiVector3D
    {
        private readonly double yz;
        private readonly double zx;
        private readonly double xy;

        public BiVector3D(double yz, double zx, double xy)
        {
            this.yz = yz;
            this.zx = zx;
            this.xy = xy;
        }

        public bool IsValid => !double.IsNaN(yz) && !double.IsNaN(zx) && !double.IsNaN(xy);

        /// <summary>The rotor exp(B/2) of this bivector.</summary>
        public Spinor3D GetRotation()
        {
            double angle = System.Math.Sqrt(yz * yz + zx * zx + xy * xy);
            if (angle == 0.0)
            {
                return new Spinor3D(1.0, 0.0, 0.0, 0.0);
            }
            double half = 0.5 * angle;
            double s = System.Math.Sin(half) / angle;
            return new Spinor3D(System.Math.Cos(half), yz * s, zx * s, xy * s);
        }
    }

    /// <summary>A unit rotor (scalar part and the parts about the X, Y and Z axes).</summary>
    public struct Spinor3D
    {
        private readonly double w;
        private readonly double x;
        private readonly double y;
        private readonly double z;

        public Spinor3D(double w, double x, double y, double z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Rotates the vector counter-clockwise (right-handed) by this rotor.</summary>
        public Vector3D RotateCCW(Vector3D v)
        {
            // v' = v + 2w (q × v) + 2 q × (q × v), with q the vector part.
            double cx = y * v.Z - z * v.Y;
            double cy = z * v.X - x * v.Z;
            double cz = x * v.Y - y * v.X;
            double ccx = y * cz - z * cy;
            double ccy = z * cx - x * cz;
            double ccz = x * cy - y * cx;
            return new Vector3D(
                v.X + 2.0 * (w * cx + ccx),
                v.Y + 2.0 * (w * cy + ccy),
                v.Z + 2.0 * (w * cz + ccz));
        }
    }
}
