/*
 * Holds a perspective camera whose position and heading ease toward target values each frame.
 * Update blends origin and heading toward targetOrigin and targetHeading. The view matrix is
 * rebuilt from them on every read, with Z as up. SetEffectParameters copies view, projection and
 * position into both shine effects, so it belongs after Update in a frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using System;
using System.Collections.Generic;

namespace Fusion {
  public class Camera {
    public bool allowControl;
    /// <summary>
    /// Values of this enum are stored per controller in leftStickState and rightStickState.
    /// </summary>
    public enum InputState {
      Pressed, Released, JustPressed, JustReleased
    }
    public static Dictionary<PlayerIndex, InputState> leftStickState = new Dictionary<PlayerIndex, InputState>();
    public static Dictionary<PlayerIndex, InputState> rightStickState = new Dictionary<PlayerIndex, InputState>();

    public static bool isControlled;

    public static Dictionary<PlayerIndex, bool> hasLeftControl = new Dictionary<PlayerIndex, bool>();
    public static Dictionary<PlayerIndex, bool> hasRightControl = new Dictionary<PlayerIndex, bool>();

    public Vector3 origin, heading;
    public Vector3 targetOrigin, targetHeading;
    public Matrix view {
      get {
        return Matrix.CreateLookAt(origin, origin + heading, up);
      }
    }
    public Matrix projection;

    public Vector2 window;

    public float fov {
      set {
        // Builds the projection from the current window size, so window must be set first, as the
        // constructor does. The near plane is 1 and the far plane is 4096.
        projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(value), window.X / window.Y, 1.0f, 4096.0f);
      }
    }

    public float aspect {
      get {
        return window.X / window.Y;
      }
    }

    public Vector3 up = new Vector3(0, 0, 1);
    public Vector3 forward = new Vector3(0, 1, 0);

    public Camera() {
      window = new Vector2(Core.bufferWidth, Core.bufferHeight);
      origin = new Vector3(0, 0, 1);
      heading = forward;
      fov = 45;
    }

    public void Update(float period) {
      // Interpolate the view matricies
      origin = Vector3.SmoothStep(origin, targetOrigin, period * 5);
      heading = Vector3.SmoothStep(heading, targetHeading, period * 8);
      // Blending two unit vectors gives a shorter vector, so heading is rescaled to unit length.
      heading.Normalize();
    }

    public void SetEffectParameters() {
      Core.shineEffect.Parameters["View"].SetValue(view);
      Core.shineEffect.Parameters["Projection"].SetValue(projection);
      Core.shineEffect.Parameters["CameraPosition"].SetValue(origin);

      Core.shineInstanced.Parameters["View"].SetValue(view);
      Core.shineInstanced.Parameters["Projection"].SetValue(projection);
      Core.shineInstanced.Parameters["CameraPosition"].SetValue(origin);
    }

    public void Draw(float period) {
    }

    public void Aim(float yaw, float pitch, float roll) {
      // Sets heading directly and skips the easing, so the next Update pulls it back toward
      // targetHeading.
      heading = Vector3.Transform(forward, Matrix.CreateFromYawPitchRoll(yaw, pitch, roll));
    }
  }
}
