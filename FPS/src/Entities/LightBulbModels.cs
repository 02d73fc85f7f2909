/*
 * Draws light-bulb models with an emissive glow and one lens-flare occlusion item per mesh.
 * LoadContent loads the base model, then records each mesh's bone position and creates and loads
 * an OcclusionItem for it, so both arrays follow the order of model.Meshes. Draw sets up each
 * mesh's BasicEffect parts, hands that mesh's flare its world-space position, and draws the mesh
 * only when the flare reports isOccluded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using FPS.Effects;

namespace FPS.Entities
{
    class LightBulbModels : BasicModel
    {
        public Vector3 Color = new Vector3(1, 0, 0.5f);
        const float glowSize = 100f;
        const float querySize = 50f;
        Texture2D glowSprite;
        public float FlickerAmount;
        
        public OcclusionItem[] lightFlares;
        public Vector3[] coronaPositions;

        static readonly BlendState ColorWriteDisable = new BlendState { ColorWriteChannels = ColorWriteChannels.None };

        public LightBulbModels(string filename)
            : base(filename)
        {
        }

        public override void LoadContent(ContentManager content)
        {
            this.glowSprite = content.Load<Texture2D>("Lens/glow");
            base.LoadContent(content);
            // One corona slot and one flare per mesh, not per part; Draw advances its index once
            // per mesh to match.
            coronaPositions = new Vector3[model.Meshes.Count];
            lightFlares = new OcclusionItem[model.Meshes.Count];
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                // Flare position is the bone translation in model space; Draw places it with the
                // entity's world matrix.
                coronaPositions[i] = modelTransforms[model.Meshes[i].ParentBone.Index].Translation;
                lightFlares[i] = new OcclusionItem();
                lightFlares[i].LoadContent(content);
            }
        }

        public void Draw(GameTime gameTime, FPSCamera camera)
        {
            if (!isVisible)
                return;
            Viewport viewport = Main.Graphics.GraphicsDevice.Viewport;
            int i = 0;
            
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart mp in mesh.MeshParts)
                {
                    Effect cEffect = mp.Effect;

                    if (cEffect is BasicEffect)
                    {
                        BasicEffect efc = (BasicEffect)cEffect;
                        // Bone transform first, then the entity's world matrix, as in BasicModel.Draw.
                        efc.World =  modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                        efc.View = camera.ViewMatrix;
                        efc.Projection = camera.ProjectionMatrix;
                        efc.DiffuseColor = new Vector3(0.75f,0.75f,0.75f);  //FENVOLOR Fix.
                        // Meshes named Flicker take their glow from FlickerAmount instead of
                        // Color.
                        if (mesh.Name != "Flicker")
                        {
                            efc.EmissiveColor = Color;
                        }
                        else
                        {
                            // Lerp from 0 to 1 returns FlickerAmount itself, so each channel glows
                            // at a fifth of it: FlickerAmount 0.5 gives 0.1.
                            efc.EmissiveColor = new Vector3(MathHelper.Lerp(0, 1, FlickerAmount) / 5);
                            if (efc.EmissiveColor == new Vector3(0))
                            {
                                // With the glow fully off the diffuse colour drops from 0.75 to
                                // 0.25, so the unlit bulb also looks darker.
                                efc.DiffuseColor = new Vector3(0.25f);
                            }
                        }
                        efc.EnableDefaultLighting();
                    }
                }
                // The model-space corona position is moved into world space with the current world
                // matrix before the flare uses it.
                lightFlares[i].Draw(gameTime, Vector3.Transform(coronaPositions[i], worldMatrix), camera);

                if(lightFlares[i].isOccluded)
                {
                    mesh.Draw();
                }

                i++;
            }
        }
    }
}
