/*
 * Holds one placed 3D model with its texture, position, Y rotation and bounding box. Set rests the
 * structure on the map terrain. The Draw that takes a player renders it with the exploration
 * camera, and the Draw without one renders it with the battle view. Both Draws read model's bones
 * and meshes, so model must be set first. The exploration Draw skips edge meshes that are nearer
 * the camera than the player, makes the model half transparent while the camera is inside its box,
 * and rebuilds the box afterwards.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using ArcLancer;
using StarCrossII;
using SpaceAdventure;

namespace TEA
{
    public class Structure
    {
        public Texture2D tex;
        public Texture2D bump;
        public Model model;
        public string model_path;
        public string tex_path;

        public Vector3 pos;
        public Vector3 rot;
        public Vector3 bounding_box_size;
        public BoundingBox box;
        public float aspect_ratio;

        public float height_offset;

        public bool has_texture;
        public bool has_effect;

        public bool isHidden;

        public string name;

        public Effect cartoon_effect;

        /// <summary>
        /// Switches for the three directional lights, all on at first, read in this order by
        /// SetEffectLights.
        /// </summary>
        public bool[] lights = new bool[3] { true, true, true };

        public Structure(string path, string texture_path, Vector3 position, Vector3 rotation, Vector3 box_size)
        {
            aspect_ratio = Main.aspect_ratio;

            model_path = path;
            // "Models/House" gives the name "House".
            name = model_path.Replace("Models/", "");

            tex_path = texture_path;

            pos = position;
            // The starting Y is kept so that Set adds terrain height to a fixed base instead of
            // piling it onto earlier results.
            height_offset = pos.Y;
            rot = rotation;

            bounding_box_size = box_size;
            // A single point at y = -1 until Draw computes the real box; a zero box_size keeps it
            // that way.
            box = new BoundingBox(new Vector3(0, -1, 0), new Vector3(0, -1, 0));

            isHidden = false;
        }

        public void Set(Map map, Vector3 sample_pos)
        {
            // On the heightmap Y is offset + bumpiness + terrain height; off it, offset + map Y.
            if (map.height_info.IsOnHeightmap(sample_pos))
            {
                pos.Y = height_offset + map.terrainBumpiness + map.height_info.GetHeight(sample_pos);
            }
            else
            {
                pos.Y = height_offset + map.pos.Y;
            }
        }

        public void Draw(Camera camera, Vector3 size, GraphicsDeviceManager graphics, GraphicsDevice device, Player player, string effect_handle)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;

                    // Bone transform, then Y rotation, then translation, so the model turns about
                    // its own origin before it is placed.
                    effect.World = transforms[mesh.ParentBone.Index]
                                * Matrix.CreateRotationY(rot.Y)
                                    * Matrix.CreateTranslation(pos);

                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = tex;

                    // Uses the box from the previous Draw, since box is only rebuilt after the
                    // meshes are drawn.
                    if (box.Contains(camera.pos) == ContainmentType.Contains)
                    {
                        effect.Alpha = 0.5f;
                    }
                    else
                    {
                        effect.Alpha = 1.0f;
                    }
                }

                Vector3 structure_pos = pos - camera.pos;
                Vector3 player_pos = player.pos - camera.pos;

                // Within 5 units of the front or back edge a mesh is drawn only if it is farther
                // from the camera along Z than the player. For example, with the structure at Z 3,
                // the camera at Z -20 and the player at Z 10, 23 < 30, so the mesh is not drawn.
                // The X edges work the same way; elsewhere meshes are always drawn.
                if (pos.Z < 5 || pos.Z > size.Z - 5)
                {
                    if (Math.Abs(structure_pos.Z) > Math.Abs(player_pos.Z))
                    {
                        if (!isHidden)
                        {
                            mesh.Draw();
                        }
                    }
                }
                else if (pos.X < 5 || pos.X > size.X - 5)
                {
                    if (Math.Abs(structure_pos.X) > Math.Abs(player_pos.X))
                    {
                        if (!isHidden)
                        {
                            mesh.Draw();
                        }
                    }
                }
                else
                {
                    if (!isHidden)
                    {
                        // Now, we can draw.
                        mesh.Draw();
                    }
                }
            }

            if (!isHidden)
            {
                if (bounding_box_size != Vector3.Zero)
                {
                    // bounding_box_size is a half-extent on each axis around pos.
                    box = new BoundingBox(pos - bounding_box_size, pos + bounding_box_size);
                }
            }
            else
            {
                // Hidden structures get a zero-size box at the origin.
                box = new BoundingBox(Vector3.Zero, Vector3.Zero);
            }
        }

        /// <summary>
        /// Battle view: no Y rotation, no edge culling, and no change to transparency or the box.
        /// </summary>
        public void Draw(Camera camera, Vector3 size, GraphicsDeviceManager graphics, GraphicsDevice device, string effect_handle)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;

                    effect.World = transforms[mesh.ParentBone.Index]
                                    * Matrix.CreateTranslation(pos);

                    effect.View = camera.battleViewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = tex;
                }

                mesh.Draw();
            }
        }

        void SetEffectPerPixelLightingEnabled(BasicEffect effect)
        {
            effect.PreferPerPixelLighting = true;
        }

        /// <summary>
        /// Sets material colours and three directional lights from different directions, each
        /// switched by the matching entry of lights, so lights needs at least three entries.
        /// </summary>
        void SetEffectLights(BasicEffect effect, bool[] lights)
        {
            effect.Alpha = 1.0f;
            effect.DiffuseColor = new Vector3(0.75f, 0.75f, 0.75f);
            effect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
            effect.SpecularPower = 5.0f;
            effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);

            effect.DirectionalLight0.Enabled = lights[0];
            effect.DirectionalLight0.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f);
            effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1.0f, -1.0f, 0.0f));
            effect.DirectionalLight0.SpecularColor = new Vector3(0.1f, 0.1f, 0.1f);

            effect.DirectionalLight1.Enabled = lights[1];
            effect.DirectionalLight1.DiffuseColor = new Vector3(0.5f, 0.5f, 0.5f);
            effect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(-1.0f, -1.0f, 0.0f));
            effect.DirectionalLight1.SpecularColor = new Vector3(0.1f, 0.1f, 0.1f);

            effect.DirectionalLight2.Enabled = lights[2];
            effect.DirectionalLight2.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
            effect.DirectionalLight2.Direction = Vector3.Normalize(new Vector3(-1.0f, -1.0f, -1.0f));
            effect.DirectionalLight2.SpecularColor = new Vector3(0.1f, 0.1f, 0.1f);

            effect.LightingEnabled = true;
        }
    }
}
