/*
 * Simulates and draws short-lived cube particles. AddParticle and AddParticles append instances
 * with a random offset, spin axis, type-dependent speed and size. Update advances every instance
 * once per call, applying per-type damping, gravity and ground contact, and drops those older than
 * two seconds. Draw sends each world matrix and color to the instanced mesh, whose cube geometry
 * Initialize loads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using System;
using System.Collections.Generic;

namespace Fusion {
  public class ParticleManager {
    /// <summary>
    /// Cap on live particles; Update trims the oldest ones beyond it, and both lists are
    /// preallocated to this size.
    /// </summary>
    public const int MaxParticles = 4096;
    public enum ParticleType {
      Twinkle, Smash, Splat
    }

    public struct ParticleInstance {
      public ParticleType type;
      public float lifetime;
      public Vector3 origin;
      public Vector3 axis;
      public float angle;
      public Vector3 velocity;
      public Vector3 scale;
      public Vector4 color;
      public Matrix world;

      /// <summary>
      /// True when the origin lies within minus to plus fieldWidth and fieldHeight; ground contact
      /// only applies inside this area.
      /// </summary>
      public bool insideField {
        get {
          if (origin.X > Core.game.fieldWidth ||
            origin.X < -Core.game.fieldWidth ||
            origin.Y > Core.game.fieldHeight ||
            origin.Y < -Core.game.fieldHeight) {
            return false;
          }
          return true;
        }
      }
    }

    public InstancedMesh imesh;
    public List<ParticleInstance> particleInstances = new List<ParticleInstance>();
    private List<ParticleInstance> toRemove = new List<ParticleInstance>();
    public ParticleManager() {
      particleInstances.Capacity = MaxParticles;
      toRemove.Capacity = MaxParticles;

      imesh = new InstancedMesh();
    }

    public void Initialize() {
      imesh.ReadBuffer(Mesh.triCubeIndices, Mesh.cubeVertices);
      imesh.primitiveType = PrimitiveType.TriangleList;
    }

    public void Update(float period) {
      // Drops entries from the front, which are the oldest because new particles are appended at
      // the end.
      while (particleInstances.Count > MaxParticles) {
        particleInstances.RemoveAt(0);
      }

      for (int i = 0; i < particleInstances.Count; i++) {
        // ParticleInstance is a struct, so this copy is edited and then written back at the end of
        // the loop.
        ParticleInstance pi = particleInstances[i];
        if (pi.type == ParticleType.Twinkle) {
          // Twinkles drift upward while slowing and shrinking.
          pi.velocity.Z += 1.2f * period;
          pi.velocity *= (1.0f - period);
          pi.scale *= (1.0f - period * 0.5f);
        } else if (pi.type == ParticleType.Smash) {
          pi.velocity *= (1.0f - period);
          pi.scale *= (1.0f - period * 2.0f);
          pi.velocity.Z -= period;

          // Below ground inside the field, the particle is clamped to Z = 0 and its velocity
          // scaled by period * 8; at period 0.016 that is 0.128, nearly stopping it. Outside the
          // field it keeps falling.
          if (pi.origin.Z < 0 && pi.insideField) {
            pi.origin.Z = 0;
            pi.velocity *= period * 8;
          }
        } else if (pi.type == ParticleType.Splat) {
          pi.velocity.X *= 1.0f - period;
          pi.velocity.Y *= 1.0f - period;
          pi.velocity.Z -= period * 8;

          if (pi.origin.Z < 0 && pi.insideField) {
            pi.origin.Z = 0;
            pi.velocity *= period * 8;
          } else {
            // Airborne splats shrink twice per call: at period 0.1 their scale becomes 0.81 in the
            // air versus 0.9 on the ground.
            pi.scale *= 1.0f - period;
          }

          pi.scale *= 1.0f - period;
        }

        // Velocity is added whole each call, not scaled by period, so it acts as a per-update
        // displacement.
        pi.origin += pi.velocity * 1.0f;
        pi.world = Matrix.CreateScale(Vector3.One * pi.scale) *
          Matrix.CreateFromAxisAngle(pi.axis, pi.angle) *
          Matrix.CreateTranslation(pi.origin);

        // Particles live for two seconds of accumulated period; expired ones are removed after the
        // loop so indexes stay valid during it.
        pi.lifetime += period;
        if (pi.lifetime >= 2.0f) {
          toRemove.Add(pi);
        }

        particleInstances[i] = pi;
      }

      // Remove uses struct value equality, removing the first instance equal field by field.
      foreach (ParticleInstance pi in toRemove) {
        particleInstances.Remove(pi);
      }
      toRemove.Clear();

    }

    public void Draw() {
      Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["Flat"];

      var matrices = new Matrix[particleInstances.Count];
      var colors = new Vector4[particleInstances.Count];
      for (int i = 0; i < particleInstances.Count; i++) {
        matrices[i] = particleInstances[i].world;
        // Every color channel, alpha included, is raised by 0.2.
        colors[i] = particleInstances[i].color + Vector4.One * 0.2f;
      }

      imesh.Draw(matrices, colors);
    }

    public virtual void AddParticle(ParticleType t, Vector3 o, Vector4 color, float scale) {
      ParticleInstance newParticle = new ParticleInstance();
      newParticle.type = t;

      // Normalizing the random vector places the particle one unit from o in a random direction.
      newParticle.origin = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
      newParticle.origin.Normalize();
      newParticle.origin += o;
      newParticle.axis = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
      newParticle.axis.Normalize();
      newParticle.angle = Common.Random(0, MathHelper.Pi);

      if (t == ParticleType.Smash) {
        // The random axis serves as both rotation axis and travel direction; smash shards are
        // stretched along X to between 2 and 16 times scale.
        newParticle.velocity = newParticle.axis * Common.Random(0.2f, 1.6f);
        newParticle.scale = new Vector3(Common.Random(2, 16), 3, 3) * scale;
      } else if (t == ParticleType.Twinkle) {
        newParticle.velocity = newParticle.axis * Common.Random(0.0f, 0.4f);
        newParticle.scale = new Vector3(Common.Random(1, 4), Common.Random(1, 4), Common.Random(1, 4)) * scale;
      } else if (t == ParticleType.Splat) {
        newParticle.velocity = newParticle.axis * Common.Random(0.8f, 2.4f);
        // Doubling Z makes splats leap higher before falling.
        newParticle.velocity.Z *= 2.0f;
        newParticle.scale = new Vector3(Common.Random(2, 16), 3, 3) * scale;
      }

      newParticle.color = color;

      particleInstances.Add(newParticle);
    }

    public virtual void AddParticles(ParticleType t, Vector3 o, Vector4 color, float scale, int number) {
      for (int i = 0; i < number; i++) {
        AddParticle(t, o, color, scale);
      }
    }
  }
}
