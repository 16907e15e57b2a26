// Stand-in for XNA's math types on this machine; the work is handed on to System.Numerics.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Vector2, Vector3, Vector4, Matrix, Color, Rectangle, BoundingSphere and MathHelper here
    /// carry far fewer members than XNA's. Each Vector3 or Matrix call copies the fields into a
    /// System.Numerics value with ToNumerics and back with From, field for field, since both
    /// libraries use the same row-vector layout with the translation in M41 to M43.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public float LengthSquared() { return X * X + Y * Y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(Vector2 v, float z) : this(v.X, v.Y, z)
        {
        }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }

        internal N.Vector3 ToNumerics() { return new N.Vector3(X, Y, Z); }
        internal static Vector3 From(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public float Length() { return ToNumerics().Length(); }
        public float LengthSquared() { return ToNumerics().LengthSquared(); }

        public void Normalize()
        {
            this = From(N.Vector3.Normalize(ToNumerics()));
        }

        public static Vector3 Cross(Vector3 a, Vector3 b) { return From(N.Vector3.Cross(a.ToNumerics(), b.ToNumerics())); }

        public static void Distance(ref Vector3 a, ref Vector3 b, out float result)
        {
            result = N.Vector3.Distance(a.ToNumerics(), b.ToNumerics());
        }

        public static Vector3 Transform(Vector3 v, Matrix m) { return From(N.Vector3.Transform(v.ToNumerics(), m.ToNumerics())); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            N.Vector4 r = N.Vector4.Transform(new N.Vector4(v.X, v.Y, v.Z, v.W), m.ToNumerics());
            return new Vector4(r.X, r.Y, r.Z, r.W);
        }

        public static Vector4 operator /(Vector4 a, float s) { return new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s); }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        internal static Matrix From(N.Matrix4x4 m)
        {
            Matrix r;
            r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13; r.M14 = m.M14;
            r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23; r.M24 = m.M24;
            r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33; r.M34 = m.M34;
            r.M41 = m.M41; r.M42 = m.M42; r.M43 = m.M43; r.M44 = m.M44;
            return r;
        }

        public static Matrix Identity { get { return From(N.Matrix4x4.Identity); } }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
        }

        public static Matrix CreateRotationX(float radians) { return From(N.Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return From(N.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return From(N.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateScale(float scale) { return From(N.Matrix4x4.CreateScale(scale)); }
        public static Matrix CreateScale(Vector3 scale) { return From(N.Matrix4x4.CreateScale(scale.ToNumerics())); }
        public static Matrix CreateTranslation(Vector3 position) { return From(N.Matrix4x4.CreateTranslation(position.ToNumerics())); }
        public static Matrix CreateTranslation(float x, float y, float z) { return From(N.Matrix4x4.CreateTranslation(x, y, z)); }

        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            return From(N.Matrix4x4.CreateLookAt(position.ToNumerics(), target.ToNumerics(), up.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            return From(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far));
        }

        public static Matrix Invert(Matrix m)
        {
            N.Matrix4x4 r;
            N.Matrix4x4.Invert(m.ToNumerics(), out r);
            return From(r);
        }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.ToNumerics() * b.ToNumerics()); }
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);
    }

    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255);
        }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
