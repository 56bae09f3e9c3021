// Stand-in for the office program's geometry (Brimeto.Vce.Geometry). Not the real one:
// only the members that the project's code uses, written from its callers.
// In the geometry of polysegs, surfaces and planes X is to the right (east) and Y up (north), as in
// Brimeto.Notelib.NLLocation; plan angles (Vector3D.Angle) are radians counter-clockwise from +X.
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
        /// <summary>A plan point: Z is not set (NaN).</summary>
        public Point3D(double x, double y)
            : this(x, y, double.NaN)
        {
        }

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

        public static Point3D operator +(Point3D p, Vector3D v)
        {
            return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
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

        /// <summary>The squared length.</summary>
        public double Length2 => X * X + Y * Y + Z * Z;

        /// <summary>The length; setting it scales the vector (a zero vector becomes one along +X).</summary>
        public double Length
        {
            get
            {
                return Magnitude;
            }
            set
            {
                double length = Magnitude;
                if (length == 0.0)
                {
                    X = value;
                    Y = 0.0;
                    Z = 0.0;
                    return;
                }
                double factor = value / length;
                X *= factor;
                Y *= factor;
                Z *= factor;
            }
        }

        /// <summary>
        /// The plan direction, radians counter-clockwise from +X in [0, 2π); setting it turns the
        /// vector about Z, keeping its plan length and Z.
        /// </summary>
        public double Angle
        {
            get
            {
                double angle = System.Math.Atan2(Y, X);
                return angle < 0.0 ? angle + 2.0 * System.Math.PI : angle;
            }
            set
            {
                double planLength = Length2D;
                X = planLength * System.Math.Cos(value);
                Y = planLength * System.Math.Sin(value);
            }
        }

        public static Vector3D CrossProduct(ref Vector3D a, ref Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>The unit vector of the same direction; a horizontal-only vector (NaN Z) keeps its NaN Z and gets a unit plan part.</summary>
        public Vector3D Direction
        {
            get
            {
                double length = double.IsNaN(Z) ? Length2D : Magnitude;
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

        public static Vector3D operator /(Vector3D v, double divisor)
        {
            return new Vector3D(v.X / divisor, v.Y / divisor, v.Z / divisor);
        }
    }

    /// <summary>The plane of all x with normal·x + d = 0.</summary>
    public struct Plane3D
    {
        public Vector3D normal;

        public double d;

        /// <summary>The plane through three points; the normal is (p2 − p1) × (p3 − p1), of unit length.</summary>
        public Plane3D(ref Point3D p1, ref Point3D p2, ref Point3D p3)
        {
            Vector3D u = p2 - p1;
            Vector3D v = p3 - p1;
            normal = Vector3D.CrossProduct(ref u, ref v);
            double length = normal.Magnitude;
            if (length > 0.0)
            {
                normal = normal / length;
            }
            d = -(normal.X * p1.X + normal.Y * p1.Y + normal.Z * p1.Z);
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
