/*
 * Loads a model by asset name and draws every mesh through its DualTextureEffect, combining each
 * bone's absolute transform with a world matrix built from Rotation and Position. LoadContent must
 * come before Draw, and so must Update, since world stays an all-zero matrix until Update runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace FPS.Entities
{
    class DualTextureModel : Entity
    {

        protected Matrix[] transforms;
        internal Model model;
        Matrix world;

        protected string filename;

        public DualTextureModel(string filename)
        {
            this.filename = filename;
        }

        public void LoadContent(ContentManager content)
        {
            model = content.Load<Model>(filename);

            transforms = new Matrix[model.Bones.Count];
            // Bone transforms are copied once at load; later changes to the bones are not picked
            // up.
            model.CopyAbsoluteBoneTransformsTo(transforms);
        }

        public void Update(GameTime gameTime)
        {
            // Yaw comes from Rotation.Y, pitch from X and roll from Z; the result is then moved to
            // Position.
            world = Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) * Matrix.CreateTranslation(Position);
        }

        public void Draw(Matrix Projection, Matrix View)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {

                // Each effect is cast to DualTextureEffect, so a mesh with any other effect type
                // throws here.
                foreach (DualTextureEffect effect in mesh.Effects)
                {
                    effect.World = transforms[mesh.ParentBone.Index] * world;

                    effect.View = View;
                    effect.Projection = Projection;

                    effect.DiffuseColor = new Vector3(0.75f);

                }
                mesh.Draw();
            }
        }
    }
}
