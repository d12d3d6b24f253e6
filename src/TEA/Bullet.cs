/*
 * Moves a projectile in a straight line and draws it with a model shared by every bullet. The
 * constructor and each Update keep an axis-aligned box of half-size 4 centred on pos, so collision
 * tests use where the bullet is now. Draw takes the shared Structure and the ship's camera and
 * renders the model at this bullet's position.
 */
using StarCross;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Bullet
    {
        public Vector3 pos;
        public Vector3 movement_speed;
        public BoundingBox box;

        /// <summary>
        /// Starts false in the constructor; nothing in this class sets it.
        /// </summary>
        public bool isDone;

        public Bullet(Vector3 start, Vector3 speed)
        {
            pos = start;
            movement_speed = speed;
            box = new BoundingBox(pos - new Vector3(4, 4, 4), pos + new Vector3(4, 4, 4));
            isDone = false;
        }

        public void Update()
        {
            // Adds one step of velocity per call, so speed is in world units per Update; e.g.
            // speed (0,0,-10) moves the bullet 10 units along -Z each call.
            pos += movement_speed;

            // BoundingBox is a value type, so it is rebuilt after the move; without this the box
            // would stay at the spawn point.
            box = new BoundingBox(pos - new Vector3(4, 4, 4), pos + new Vector3(4, 4, 4));
        }

        public void Draw(Structure playerBullet, StarShip starShip, GraphicsDeviceManager graphics, GraphicsDevice device)
        {
            Matrix[] transforms = new Matrix[playerBullet.model.Bones.Count];
            playerBullet.model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in playerBullet.model.Meshes)
            {
                // Each effect gets world = bone transform, then the Structure's X, Y and Z
                // rotations, then translation to this bullet's pos, so one Structure can render
                // any number of bullets.
                foreach (Effect effect in mesh.Effects)
                {
                    // has_effect lives on the shared Structure, so the Toon technique is set on
                    // each effect at the first draw only.
                    if (!playerBullet.has_effect)
                    {
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                    }

                    // Set its parameters
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(playerBullet.rot.X) * Matrix.CreateRotationY(playerBullet.rot.Y) * Matrix.CreateRotationZ(playerBullet.rot.Z) * Matrix.CreateTranslation(pos));
                    // The camera looks from the ship's cameraPos toward the origin, with Y up.
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(starShip.cameraPos, Vector3.Zero, Vector3.Up));
                    // A 45-degree field of view with near plane 1 and far plane 2000; geometry
                    // outside that depth range is clipped.
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), playerBullet.aspect_ratio, 1f, 2000f));
                    effect.Parameters["Texture"].SetValue(playerBullet.tex);
                    playerBullet.has_texture = true;
                }

                mesh.Draw();
            }
            playerBullet.has_effect = true;

            // Refreshes the Structure's own box from the Structure's pos, not this bullet's, and
            // only once a nonzero size has been set.
            if (playerBullet.bounding_box_size != Vector3.Zero) playerBullet.box = new BoundingBox(playerBullet.pos - playerBullet.bounding_box_size, playerBullet.pos + playerBullet.bounding_box_size);
        }
    }
}
