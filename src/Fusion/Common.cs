/*
 * Static math, drawing, dice and string helpers, used as Common.Method calls. Angles run clockwise
 * from "up" (negative Y): V2ToAngle and AngleToV2 invert each other, and RotateV2 goes through
 * both. All random helpers draw from one Random object on a lazily created singleton, inst.
 * DrawModel sets the effect's World matrix and pushes it before drawing, and BatchModel repeats
 * this once per transform.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Constrictor;

namespace Fusion {
	class Common {
		/// <summary>
		/// Created on first use by the rnd getter, so the dice and Random helpers share one
		/// sequence.
		/// </summary>
		private Random pRnd;
		private static Common pInstance;

		/// <summary>
		/// Wraps an angle into [0, 2π) by adding or subtracting whole turns; 7.0 becomes about
		/// 0.717.
		/// </summary>
		public static float ClampAngle(float angle) {
			while (angle >= 2 * Math.PI) angle -= (float)(2 * Math.PI);
			while (angle < 0) angle += (float)(2 * Math.PI);
			return angle;
		}

		/// <summary>
		/// Returns +1 or -1 for the shorter way to turn from aFrom to aTo, or 0 when they match
		/// after wrapping. With aFrom 0.1 and aTo 6.0, 6.0 - π is about 2.86, which is over 0.1, so
		/// the result is -1.
		/// </summary>
		public static int ShortAngle(float aFrom, float aTo) {
			aFrom = ClampAngle(aFrom);
			aTo = ClampAngle(aTo);
			if (aTo > aFrom) {
				return (aTo - (float)Math.PI <= aFrom) ? 1 : -1;
			} else if (aFrom > aTo) {
				return (aFrom - (float)Math.PI <= aTo) ? -1 : 1;
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Gives the unsigned gap going the short way round. With a 0.1 and b 6.0 the raw gap of
		/// 5.9 is over π, so it returns 2π - 6.0 + 0.1, about 0.383.
		/// </summary>
		public static float AngleDistance(float a, float b) {
			float from, to;
			if (a > b) {
				to = a;
				from = b;
			} else {
				to = b;
				from = a;
			}
			if (to - from > Math.PI) {
				return (float)(Math.PI * 2) - to + from;
			} else {
				return to - from;
			}
		}

		//A convenient way to turn a Vector2 "facing" into a rotation.
		public static float V2ToAngle(Vector2 vect) {
			// A zero vector has no direction, so it maps to 0 (up) and Normalize is never reached.
			if (vect.Length() == 0) {
				return 0;
			}
			vect.Normalize();
			// The + π/2 makes (0,-1) give 0 and (1,0) give π/2, matching AngleToV2.
			return (float)Math.Atan2(vect.Y, vect.X) + (float)Math.PI / 2;
		}

		public static float V3ToAngle(Vector3 vect) {
			if (vect.Length() == 0) {
				return 0;
			}
			vect.Normalize();
			return (float)Math.Atan2(vect.Y, vect.X) + (float)Math.PI / 2;
		}

		//A convenient way to rotate a Vector2 by an angle.
		public static Vector2 RotateV2(Vector2 vect, float angle) {
			// Keeps the length but adds angle to the current heading, so (1,0) turned by π/2
			// becomes (0,1).
			return AngleToV2(angle + V2ToAngle(vect)) * vect.Length();
		}

		public static Vector3 RotateV3(Vector3 vect, float angle) {
			return AngleToV3(angle + V3ToAngle(vect)) * vect.Length();
		}

		//Convert an angle into a point on a circle of radius 1.
		public static Vector2 AngleToV2(float angle) {
			// Sin for X and negated cos for Y put 0 at (0,-1), with the angle growing clockwise in
			// screen space.
			return new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle) * -1);
		}

		public static Vector3 AngleToV3(float angle) {
			return new Vector3((float)Math.Sin(angle), (float)Math.Cos(angle) * -1, 0);
		}

		// Game-specific Vector Helpers

		//Get the mins and maxs of 2 component vectors.
		public static Vector2 VectorMin(Vector2 vA, Vector2 vB) {
			return new Vector2(
				MathHelper.Min(vA.X, vB.X),
				MathHelper.Min(vA.Y, vB.Y)
			);
		}

		public static Vector3 VectorMin(Vector3 vA, Vector3 vB) {
			return new Vector3(
				MathHelper.Min(vA.X, vB.X),
				MathHelper.Min(vA.Y, vB.Y),
				MathHelper.Min(vA.Z, vB.Z)
			);
		}

		public static Vector2 VectorMax(Vector2 vA, Vector2 vB) {
			return new Vector2(
				MathHelper.Max(vA.X, vB.X),
				MathHelper.Max(vA.Y, vB.Y)
			);
		}

		public static Vector3 VectorMax(Vector3 vA, Vector3 vB) {
			return new Vector3(
				MathHelper.Max(vA.X, vB.X),
				MathHelper.Max(vA.Y, vB.Y),
				MathHelper.Max(vA.Z, vB.Z)
			);
		}

		//Get the mod of 2 components.
		public static Vector2 VectorMod(Vector2 v, float mod) {
			float x = v.X % mod;
			float y = v.Y % mod;
			// Takes away each component's remainder, which snaps it toward zero onto a multiple of
			// mod. For example, (17,-5) with mod 4 gives (16,-4).
			return v - new Vector2(x, y);
		}

		public static Vector3 VectorMod(Vector3 v, float mod) {
			float x = v.X % mod;
			float y = v.Y % mod;
			float z = v.Z % mod;
			return v - new Vector3(x, y, z);
		}

		//Convert negative components into positive components.
		public static Vector2 DeSign(Vector2 signed) {
			if (signed.X < 0) {
				signed.X = signed.X * -1;
			}
			if (signed.Y < 0) {
				signed.Y = signed.Y * -1;
			}
			return signed;
		}

		public static Vector3 DeSign(Vector3 signed) {
			if (signed.X < 0) {
				signed.X = signed.X * -1;
			}
			if (signed.Y < 0) {
				signed.Y = signed.Y * -1;
			}
			if (signed.Z < 0) {
				signed.Z = signed.Z * -1;
			}
			return signed;
		}

		//Calculate the vector from one point to another.
		public static Vector2 Look(Vector2 from, Vector2 to) {
			return to - from;
		}

		public static Vector3 Look(Vector3 from, Vector3 to) {
			return to - from;
		}

		//Calculate the midpoint between 2 points.
		public static Vector2 VectorMid(Vector2 tl, Vector2 br) {
			return (tl + ((br - tl) * 0.5f));
		}

		public static Vector3 VectorMid(Vector3 tl, Vector3 br) {
			return (tl + ((br - tl) * 0.5f));
		}

		//Find the point between from and to along vector from to to by scale percent
		public static Vector3 VectorLerp(Vector3 from, Vector3 to, float scale) {
			Vector3 look = to - from;
			return from + look * scale;
		}

		//A convenient way to draw a model with one function call.
		public static void DrawModel(Model model, Effect effect, Matrix world) {
			// The World value has to be committed before Draw, or the meshes render with the old
			// matrix.
			effect.Parameters["World"].SetValue(world);
			effect.CommitChanges();

			for (int j = 0; j < model.Meshes.Count; ++j) {
				for (int i = 0; i < model.Meshes[j].MeshParts.Count; ++i) {
					// Assigns the effect to every mesh part, and the model keeps it after this
					// call returns.
					model.Meshes[j].MeshParts[i].Effect = effect;
				}
				model.Meshes[j].Draw();
			}
		}

		public static void BatchModel(Model model, Effect effect, Matrix[] transforms) {
			for (int i = 0; i < transforms.Length; ++i) {
				DrawModel(model, effect, transforms[i]);
			}
		}

		/// <summary>
		/// colors is indexed by the transform index, so it needs at least as many entries as
		/// transforms.
		/// </summary>
		public static void BatchModel(Model model, Effect effect, Matrix[] transforms, Vector4[] colors) {
			for (int i = 0; i < transforms.Length; ++i) {
				effect.Parameters["Color"].SetValue(colors[i]);
				DrawModel(model, effect, transforms[i]);
			}
		}

		//Convenient way to roll n dice.
		private Random rnd {
			get {
				if (pRnd == null) pRnd = new Random();
				return pRnd;
			}
		}

		public static int D6() {
			return 1 + inst.rnd.Next(6);
		}

		/// <summary>
		/// Adds n rolls of 1 to 6; an n of zero or less returns 0.
		/// </summary>
		public static int D6(int n) {
			int ret = 0;
			while (n > 0) {
				n--;
				ret += 1 + inst.rnd.Next(6);
			}
			return ret;
		}

		//Convenient way to use reflection.
		public static object NewType(Type type) {
			return Activator.CreateInstance(type);
		}

		//Convenient timer from a boolean.
		public static void BoolTimer(bool state, ref int value, int max) {
			// value counts up to max while state is true and down to -max while it is false. A
			// change of state first resets it to 0, so with max 3, a true value of 3 becomes -1 on
			// the first false call.
			if (state) {
				if (value < 0) value = 0;
				if (value < max) value = value + 1;
			} else {
				if (value > 0) value = 0;
				if (value > -max) value = value - 1;
			}
		}

		//Getting random numbers of common forms.
		public static float Random() {
			return (float)inst.rnd.NextDouble();
		}

		public static float Random(float min, float max) {
			// Scales a number in [0,1) onto [min, max).
			return min + Random() * (max - min);
		}

		public static int RndmSign() {
			for (double d = 0.5; d == 0.5; d = inst.rnd.NextDouble()) {
			}
			return inst.rnd.NextDouble() > 0.5 ? 1 : -1;
		}

		//Absolute Slop value of what a float "should" be.
		public static float Round(float fValue, float fIncrement) {
			// Scaling by 10,000,000 first lets the % work on larger numbers. Round(0.26, 0.1)
			// leaves a remainder near 0.06, which is at least half the step, so it rounds up to
			// about 0.3.
			float k = 10000000;
			fValue *= k;
			fIncrement *= k;

			float remainder = fValue % fIncrement;
			// % keeps the sign of fValue, so this brings a negative remainder into [0, fIncrement)
			// and negative inputs round the same way.
			if (remainder < 0) remainder += fIncrement;

			if (remainder < fIncrement * 0.5f)
				return (fValue - remainder) / k; // rounding DOWN
			else
				return (fValue - remainder + fIncrement) / k; // rounding UP
		}

		//Drop in Vector4 methods from C++ library.
		public static Color Alpha(Color c, float a) {
			// Keeps the RGB of c and sets alpha to a, which is on a 0 to 1 scale.
			return new Color(new Vector4(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, a));
		}

		/// <summary>
		/// Moves from toward to by amt and clamps at to, so Step(0.9, 1, 0.25) returns 1. Equal
		/// values come back unchanged.
		/// </summary>
		public static float Step(float from, float to, float amt) {
			if (from < to) {
				from += amt;
				if (from > to) return to;
			} else if (from > to) {
				from -= amt;
				if (from < to) return to;
			}
			return from;
		}

		/// <summary>
		/// Steps each component on its own, so some components can arrive before others.
		/// </summary>
		public static Vector4 Step(Vector4 from, Vector4 to, float amt) {
			return new Vector4(
				Step(from.X, to.X, amt),
				Step(from.Y, to.Y, amt),
				Step(from.Z, to.Z, amt),
				Step(from.W, to.W, amt)
			);
		}

		//Methods to convert strings to a bunch of things.
		public static object ConvertString(string str) {
			// Matches only the exact lowercase words; any other string gives null.
			if (str == "true") {
				return true;
			} else if (str == "false") {
				return false;
			} else {
				return null;
			}
		}

		public static bool BoolFromString(string str) {
			bool value = false;
			return value;
		}

		public static int IntFromString(string str) {
			int value = 0;
			return value;
		}

		public static float FloatFromString(string str) {
			float value = 0;
			return value;
		}

		public static Vector3 V2FromString(string str) {
			Vector3 value = new Vector3();
			SplitStringList(str, ",");
			return value;
		}

		public static Vector3 V3FromString(string str) {
			Vector3 value = new Vector3();
			SplitStringList(str, ",");
			return value;
		}

		public static Vector4 V4FromString(string str) {
			Vector4 value = new Vector4();
			SplitStringList(str, ",");
			return value;
		}

		public static Color ColorFromString(string str) {
			return new Color(V4FromString(str));
		}

		//String splitting conveniences.
		public static string SplitStringFirst(string str, string split) {
			int i = str.IndexOf(split);
			// When split is not found, the whole string is returned.
			if (i < 0) i = str.Length;
			return str.Substring(0, i);
		}

		public static string SplitStringSecond(string str, string split) {
			int i = str.IndexOf(split);
			// When split is not found, the whole string is returned instead of an empty one.
			if (i == -1) return str;
			return str.Substring(i + split.Length, str.Length - i - split.Length);
		}

		public static List<string> SplitStringList(string str, string split) {
			List<string> pList = new List<string>();
			// The next start is just after the separator that was found. "a,b" gives "a" and then
			// "b", and a trailing separator adds a final empty string.
			for (int i = 0; i >= 0; i = str.IndexOf(split, i) + split.Length) {
				int next = str.IndexOf(split, i);
				// An empty separator adds the rest of the string as one item, which stops the loop
				// from spinning at the same index.
				if (next >= 0 && split.Length > 0) {
					pList.Add(str.Substring(i, next - i));
				} else {
					pList.Add(str.Substring(i, str.Length - i));
					break;
				}
			}
			return pList;
		}

		//Static members so that Common.Type functions will work as expected.
		public static Common inst {
			get {
				if (pInstance == null) pInstance = new Common();
				return pInstance;
			}
		}
	}
}
