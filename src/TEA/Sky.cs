/*
 * Draws a sky model with its texture, both built from the content pipeline. SkyReader is the
 * reader that turns the serialized data into a Sky. Draw applies the given view and projection
 * matrices to every effect on every mesh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Sky
    {
        Model skyModel;
        Texture skyTexture;

        internal Sky(ContentReader input)
        {
            // The model and texture are read back in this order, so it must match the order in
            // which they were written.
            skyModel = input.ReadObject<Model>();
            skyTexture = input.ReadObject<Texture>();
        }

        public void Draw(Matrix view, Matrix projection)
        {
            foreach (ModelMesh mesh in skyModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                    effect.Parameters["Texture"].SetValue(skyTexture);
                }
                // SaveState restores the device render states after each mesh is drawn.
                mesh.Draw(SaveStateMode.SaveState);
            }
        }
    }

    public class SkyReader : ContentTypeReader<Sky>
    {
        protected override Sky Read(ContentReader input, Sky existingInstance)
        {
            return new Sky(input);
        }
    }
}
