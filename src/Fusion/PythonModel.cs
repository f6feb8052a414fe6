/*
 * Draws a segmented creature as a hinged head and jaw, an instanced chain of body pieces and a
 * tail. UpdateMatrices writes world matrices and per-piece colors from the creature's pose into
 * static fields. Draw calls it before issuing the draws, so the fields hold only the creature most
 * recently drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using System;

namespace Fusion {
  public class PythonModel {
    /// <summary>
    /// Fixed at Creature.MaxLength, so a currentLength above that would throw while these are
    /// filled.
    /// </summary>
    public static Matrix[] bodyMatrices = new Matrix[Creature.MaxLength];
    public static Vector4[] bodyColors = new Vector4[Creature.MaxLength];

    public static Model headModel;
    public static Model jawModel;
    public static InstancedModel bodyModel;
    public static Model tailModel;

    public static int length;
    public static Matrix headMatrix;
    public static Matrix jawMatrix;
    public static Matrix tailMatrix;

    public static void UpdateMatrices(Creature creature) {
      // Opposite X rotations by jawAngle open the head and jaw away from each other, before the
      // turn to angle and the move to origin.
      headMatrix = Matrix.CreateScale(creature.radius * creature.edgeScale) *
        Matrix.CreateRotationX(creature.jawAngle) *
        Matrix.CreateRotationZ(creature.angle) *
        Matrix.CreateTranslation(creature.origin);

      jawMatrix = Matrix.CreateScale(creature.radius * creature.edgeScale) *
        Matrix.CreateRotationX(-creature.jawAngle) *
        Matrix.CreateRotationZ(creature.angle) *
        Matrix.CreateTranslation(creature.origin);

      length = creature.currentLength;

      // Pieces whose index is below length times dashCharge get dashColor added; length 6 and
      // dashCharge 0.5 give 3, so pieces 0 to 2 are tinted.
      float dashCount = length * creature.dashCharge;
      for (int i = 0; i < length; i++) {
        bodyMatrices[i] = Matrix.CreateScale(creature.pieces[i].radius * creature.pieces[i].edgeScale) *
            Matrix.CreateRotationZ(creature.pieces[i].angle) *
            Matrix.CreateTranslation(creature.pieces[i].origin);

        if ((Core.game.mode == GameMode.Normal || Core.game.mode == GameMode.Predator) &&
          i < creature.predatorTimer) {
          bodyColors[i] = Creature.predatorColor;
        } else {
          bodyColors[i] = creature.Color;
        }

        if (i < dashCount) {
          bodyColors[i] += Creature.dashColor;
        }
      }

      // The tail matrix is refreshed only for a non-empty body, which matches Draw skipping the
      // tail when length is 0.
      if (length > 0) {
        tailMatrix = Matrix.CreateScale(creature.tailPiece.radius * creature.tailPiece.edgeScale) *
            Matrix.CreateRotationZ(creature.tailPiece.angle) *
            Matrix.CreateTranslation(creature.tailPiece.origin);
      }
    }

    public static void Draw(Creature creature) {
      UpdateMatrices(creature);

      if (creature.predatorTimer > 0 && creature.predatorFlash > 0 &&
        (Core.game.mode == GameMode.Normal || Core.game.mode == GameMode.Predator)) {
        Core.shineEffect.Parameters["Color"].SetValue(Creature.predatorColor);
      } else {
        Core.shineEffect.Parameters["Color"].SetValue(creature.Color);
      }

      Common.DrawModel(headModel, Core.shineEffect, headMatrix);
      Common.DrawModel(jawModel, Core.shineEffect, jawMatrix);

      if (length > 0) {
        // The copy holds only the current pieces, because slots past length in bodyMatrices can
        // keep data from a longer creature.
        var matrices = new Matrix[length];
        Array.Copy(bodyMatrices, matrices, length);
        bodyModel.DrawInstances(matrices, bodyColors);

        Core.shineEffect.Parameters["Color"].SetValue(creature.Color);
        Common.DrawModel(tailModel, Core.shineEffect, tailMatrix);
      }
    }
  }
}
