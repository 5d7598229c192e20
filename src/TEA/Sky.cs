/*
 * Holds a sky model and its texture, loaded through the content pipeline. SkyReader builds a Sky
 * by reading the model first and then the texture, and the content writer must use the same order.
 * Draw sets View, Projection and Texture by name, so every effect on the model needs parameters
 * with those names.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace TEA
{
    public class Sky
    {
        Model skyModel;
        Texture skyTexture;

        internal Sky(ContentReader input)
        {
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
                mesh.Draw();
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
