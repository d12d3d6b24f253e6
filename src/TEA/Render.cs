/*
 * Holds the render targets and textures for a sketch-style post-process and applies it. Update
 * picks a new random jitter every 50 ms. ChangeEffectUsedByModel swaps a model's effects for
 * textured copies of a replacement effect. ApplyPostprocess draws the scene render target through
 * the effect's ColorSketch technique, and the caller must set sceneRenderTarget and sketch_tex
 * before calling it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace TEA
{
    public class Render
    {
        public Texture2D sketch_tex;

        public RenderTarget2D sceneRenderTarget;
        public Texture2D backRenderTarget;
        public RenderTarget2D normalDepthRenderTarget;

        public Texture2D screen_shot;

        public Vector2 jitter;
        public float time_to_next_jitter;

        Random rand = new Random();

        public Render() { }

        public void Update(GameTime gametime)
        {
            time_to_next_jitter -= gametime.ElapsedGameTime.Milliseconds;

            if (time_to_next_jitter <= 0)
            {
                // Both components fall in [0, 1), giving the shader a fresh offset twenty times
                // per second.
                jitter = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());

                time_to_next_jitter = 50;
            }
        }
        public void ChangeEffectUsedByModel(Model model, Texture2D tex, Effect replacementEffect)
        {
            Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

            Effect newEffect;

            foreach (ModelMesh mesh in model.Meshes)
            {
                // We have a mapping from old to new effects, so we apply the
                // same effect to all parts that used the old one.
                foreach (Effect oldEffect in mesh.Effects)
                {
                    if (!effectMapping.ContainsKey(oldEffect))
                    {
                        // Cloning leaves the caller's replacementEffect unchanged. Each clone gets
                        // tex and TextureEnabled set, so the replacement must expose both
                        // parameters.
                        newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);

                        newEffect.Parameters["Texture"].SetValue(tex);
                        newEffect.Parameters["TextureEnabled"].SetValue(true);

                        effectMapping.Add(oldEffect, newEffect);
                    }
                }

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // The lookup works because every part's current effect is listed in
                    // mesh.Effects and was therefore mapped above.
                    part.Effect = effectMapping[part.Effect];
                }
            }
        }

        public void ApplyPostprocess(SpriteBatch batch, Effect postprocessEffect, Rectangle sizeRect, GraphicsDevice device)
        {
            EffectParameterCollection parameters;

            string techniqueName = "ColorSketch";

            parameters = postprocessEffect.Parameters;

            parameters["SketchThreshold"].SetValue(0.1f);
            parameters["SketchBrightness"].SetValue(0.45f);

            parameters["SketchJitter"].SetValue(jitter);

            parameters["SketchTexture"].SetValue(sketch_tex);

            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[techniqueName];

            // Immediate mode sends the sprite draw at once, while the effect pass begun below is
            // active, so the pass's shader processes the scene texture. No blending keeps the
            // output opaque.
            batch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

            postprocessEffect.Begin();
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

                device.Clear(Color.Black);

                batch.Draw(sceneRenderTarget.GetTexture(), sizeRect, Color.White);

            batch.End();
            
            postprocessEffect.CurrentTechnique.Passes[0].End();
            postprocessEffect.End();
        }
    }
}
