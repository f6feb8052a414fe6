// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: the math types that the game uses, with XNA's conventions (row vectors, right-handed), their work
// handed to System.Numerics.
using System;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// As a record struct, this prints through ToString in the record form, such as Vector2 { X =
    /// 1, Y = 2 }, unlike XNA, which prints {X:1 Y:2}; the other record structs below behave the
    /// same way.
    /// </summary>
    public record struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float value) : this(value, value) { }
        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => default;

        public float Length() => N.Length();
        public void Normalize() { this = From(Num.Vector2.Normalize(N)); }

        internal Num.Vector2 N => new Num.Vector2(X, Y);
        internal static Vector2 From(Num.Vector2 v) => new Vector2(v.X, v.Y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => From(a.N + b.N);
        public static Vector2 operator -(Vector2 a, Vector2 b) => From(a.N - b.N);
        public static Vector2 operator -(Vector2 v) => From(-v.N);
        public static Vector2 operator *(Vector2 v, float scale) => From(v.N * scale);
    }

    public record struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => default;
        public static Vector3 One => new Vector3(1, 1, 1);
        public static Vector3 Up => new Vector3(0, 1, 0);
        public static Vector3 Backward => new Vector3(0, 0, 1);

        public float Length() => N.Length();
        public void Normalize() { this = Normalize(this); }

        public static Vector3 Normalize(Vector3 v) => From(Num.Vector3.Normalize(v.N));
        public static float Distance(Vector3 a, Vector3 b) => Num.Vector3.Distance(a.N, b.N);
        public static Vector3 Transform(Vector3 v, Matrix m) => From(Num.Vector3.Transform(v.N, m.M));

        public static Vector3 SmoothStep(Vector3 from, Vector3 to, float amount)
        {
            float t = Math.Clamp(amount, 0, 1);
            return From(Num.Vector3.Lerp(from.N, to.N, t * t * (3 - 2 * t)));
        }

        internal Num.Vector3 N => new Num.Vector3(X, Y, Z);
        internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.N + b.N);
        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.N - b.N);
        public static Vector3 operator *(Vector3 a, Vector3 b) => From(a.N * b.N);
        public static Vector3 operator *(Vector3 v, float scale) => From(v.N * scale);
    }

    public record struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Vector4 Zero => default;
        public static Vector4 One => new Vector4(1, 1, 1, 1);

        internal Num.Vector4 N => new Num.Vector4(X, Y, Z, W);
        internal static Vector4 From(Num.Vector4 v) => new Vector4(v.X, v.Y, v.Z, v.W);

        public static Vector4 operator +(Vector4 a, Vector4 b) => From(a.N + b.N);
        public static Vector4 operator *(Vector4 v, float scale) => From(v.N * scale);
    }

    public record struct Matrix
    {
        internal Num.Matrix4x4 M;

        private Matrix(Num.Matrix4x4 m) { M = m; }

        public static Matrix CreateScale(float scale) => new Matrix(Num.Matrix4x4.CreateScale(scale));
        public static Matrix CreateScale(Vector3 scales) => new Matrix(Num.Matrix4x4.CreateScale(scales.N));
        public static Matrix CreateRotationX(float radians) => new Matrix(Num.Matrix4x4.CreateRotationX(radians));
        public static Matrix CreateRotationY(float radians) => new Matrix(Num.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateRotationZ(float radians) => new Matrix(Num.Matrix4x4.CreateRotationZ(radians));
        public static Matrix CreateTranslation(Vector3 position) => new Matrix(Num.Matrix4x4.CreateTranslation(position.N));
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix(Num.Matrix4x4.CreateTranslation(x, y, z));
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle) => new Matrix(Num.Matrix4x4.CreateFromAxisAngle(axis.N, angle));
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) => new Matrix(Num.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector) =>
            new Matrix(Num.Matrix4x4.CreateLookAt(cameraPosition.N, cameraTarget.N, cameraUpVector.N));

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance) =>
            new Matrix(Num.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));

        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a.M * b.M);
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float PiOver4 = MathF.PI / 4;

        public static float ToRadians(float degrees) => degrees * Pi / 180;
        public static float Min(float value1, float value2) => Math.Min(value1, value2);
        public static float Max(float value1, float value2) => Math.Max(value1, value2);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public record struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(float r, float g, float b, float a)
        {
            R = ToByte(r); G = ToByte(g); B = ToByte(b); A = ToByte(a);
        }

        public Color(Vector4 color) : this(color.X, color.Y, color.Z, color.W) { }

        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color TransparentBlack => default;
        public static Color Black => FromBytes(0, 0, 0);
        public static Color White => FromBytes(255, 255, 255);
        public static Color Red => FromBytes(255, 0, 0);
        public static Color Green => FromBytes(0, 128, 0);
        public static Color Cyan => FromBytes(0, 255, 255);
        public static Color Yellow => FromBytes(255, 255, 0);
        public static Color Orange => FromBytes(255, 165, 0);
        public static Color BlueViolet => FromBytes(138, 43, 226);
        public static Color RoyalBlue => FromBytes(65, 105, 225);

        private static byte ToByte(float value) => (byte)MathF.Round(Math.Clamp(value, 0, 1) * 255);
        private static Color FromBytes(byte r, byte g, byte b) => new Color { R = r, G = g, B = b, A = 255 };
    }

    public record struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }
}
