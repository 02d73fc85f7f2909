/*
 * Wraps a content-pipeline Model as a placed entity and draws it either with its own BasicEffects
 * or with a shader swapped into each part. LoadContent must run first: it loads the model, bakes
 * the absolute bone transforms and stores each BasicEffect part's colour, texture and specular
 * power in a MeshTag. Update rebuilds the world matrix, and every Draw multiplies it by each
 * mesh's bone transform. A custom-effect draw runs CacheEffects, SetModelEffect, the matrix Draw
 * and RestoreEffects in that order, and the tags carry part data and cached effects between those
 * calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FPS.Effects;
using FPS.Materials;
using BoxCollider;
using FPS.GlaiveEngine;

namespace FPS.Entities
{
    class BasicModel : Entity
    {
        #region INFO
        internal Model model;
        /// <summary>
        /// Absolute transform of each bone, indexed by bone index; filled once in LoadContent, so
        /// later changes to the model's bones are not picked up.
        /// </summary>
        internal Matrix[] modelTransforms;
        private string filename = "";
        internal Matrix worldMatrix = Matrix.Identity;
        public Material Material { get; set; }
        public Vector3 DiffuseColor = new Vector3(0.1f, 0.2f, 0.3f);
        public Vector3 AmbientColor = new Vector3(0.54f, 0.54f, 0.541f);
        internal BoundingBox BoundingBox;
        /// <summary>
        /// Set by generateTags to the texture of the last BasicEffect part it visits.
        /// </summary>
        internal Texture2D basicTexture;
        public float SpecularPower { get; set; }
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Only stores the asset name; nothing is loaded until LoadContent. Starts visible, fully
        /// opaque, with specular power 8.
        /// </summary>
        public BasicModel(string filename)
        {
            this.filename = filename;
            Material = new Material();
            SpecularPower = 8f;
            isVisible = true;
            Alpha = 1f;
        }
        #endregion
        #region  MODEL LOADING + MODEL METHODS

        public virtual void LoadContent(ContentManager content)
        {
            model = content.Load<Model>(filename);
            modelTransforms = new Matrix[model.Bones.Count];
            // Absolute transforms already include every ancestor bone, so Draw needs only one
            // multiply per mesh.
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);
            // Must run while the parts still hold their pipeline BasicEffects, since it reads
            // their colour and texture before any effect is swapped in.
            generateTags();
        }
        public void Update(GameTime gameTime)
        { 
            // While hidden the world matrix keeps its last value until the entity is visible
            // again.
            if (!isVisible)
                return;
            // XNA uses row vectors, so the product applies left to right: scale, then yaw about Y,
            // pitch about X and roll about Z, then the move to Position.
            worldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) * Matrix.CreateTranslation(Position);
        }
        public virtual void Draw(Camera camera, Effect effect)
        {
            // Swaps in a copy of the given effect per part only for this draw, so each part keeps
            // its own texture and colour: the mesh parts' own effects are saved first and put back
            // after, so later draws see the original effects.
            CacheEffects();
            SetModelEffect(effect,true);
            Draw(camera.ViewMatrix,camera.ProjectionMatrix,camera.Position);
            RestoreEffects();
            }
        public virtual void Draw(FPSCamera camera)
        {
            Draw(camera.ViewMatrix, camera.ProjectionMatrix, camera.WorldMatrix.Translation);
        }
        public virtual void Draw(Matrix View, Matrix Projection, Vector3 CameraPosition)
        {
            if (!isVisible) 
                return;

            // Render Model
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart mp in mesh.MeshParts)
                {                   
                    Effect cEffect = mp.Effect;

                    if (cEffect is BasicEffect)
                    {
                        BasicEffect efc = (BasicEffect)cEffect;
                        // Bone transform first, then the entity's world matrix, so the part is
                        // placed in model space before the whole model moves.
                        efc.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                        efc.View = View;
                        efc.Projection = Projection;
                        efc.LightingEnabled = true;
                        // Lighting is reset on every draw, overriding the model's own diffuse
                        // colour; that colour survives only in the part's MeshTag.
                        efc.DiffuseColor = new Vector3(1f,1f,1f);  //FENVOLOR Fix.
                        efc.PreferPerPixelLighting = true;
                        efc.EnableDefaultLighting();
                    }
                    else
                    {
                        // Names the shader does not declare are skipped by setEffectParameter; the
                        // Material then writes its own parameters into the same effect.
                        setEffectParameter(cEffect, "World", modelTransforms[mesh.ParentBone.Index] * worldMatrix);
                        setEffectParameter(cEffect, "View", View);
                        setEffectParameter(cEffect, "Projection", Projection);
                        setEffectParameter(cEffect, "CameraPosition", CameraPosition);
                        setEffectParameter(cEffect, "Alpha", Alpha);
                        Material.SetEffectParameters(cEffect);
                    }
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Each overload returns quietly when the effect lacks that parameter name, so one call
        /// list serves shaders that declare different subsets.
        /// </summary>
        private void setEffectParameter(Effect effect, string paramName, Vector3 val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        private void setEffectParameter(Effect effect, string paramName, Matrix val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        private void setEffectParameter(Effect effect, string paramName, Texture2D val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        private void setEffectParameter(Effect effect, string paramName, Vector2 val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        private void setEffectParameter(Effect effect, string paramName, float val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        private void setEffectParameter(Effect effect, string paramName, bool val)
        {
            if (effect.Parameters[paramName] == null)
                return;
            effect.Parameters[paramName].SetValue(val);
        }
        /// <summary>
        /// With CopyEffect true each part gets its own clone, so the texture and colour written
        /// below stay per part; with false all parts share one instance and draw with the values
        /// written for the last part.
        /// </summary>
        public void SetModelEffect(Effect effect, bool CopyEffect)
        {           
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    Effect cEffect = effect;
                    if (CopyEffect)
                        cEffect = effect.Clone();
                    MeshTag tag = ((MeshTag)meshPart.Tag);
                    
                    #region TAGS
                    // A part without a texture gets TextureEnabled false, so the shader can use
                    // the diffuse colour alone.
                    if (tag.Texture != null)
                    {
                        setEffectParameter(cEffect, "BasicTexture", tag.Texture);
                        setEffectParameter(cEffect, "TextureEnabled", true);
                    }
                    else
                        setEffectParameter(cEffect, "TextureEnabled", false);
                    setEffectParameter(cEffect, "DiffuseColor", tag.Color);
                    
                    #endregion
                    meshPart.Effect = cEffect;
                }
            }
        }
        public float Alpha { get; set; }
        /// <summary>
        /// Only parts whose effect is a BasicEffect get a tag, which keeps the pipeline values for
        /// feeding to replacement shaders later.
        /// </summary>
        private void generateTags()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    if (meshPart.Effect is BasicEffect)
                    {
                        BasicEffect effect = (BasicEffect)meshPart.Effect;
                        MeshTag tag = new MeshTag(effect.DiffuseColor, effect.Texture, effect.SpecularPower);
                        basicTexture = effect.Texture;
                        meshPart.Tag = tag;
                    }
                }
            }
        }
        /// <summary>
        /// Calling this twice before RestoreEffects overwrites the first saved effect.
        /// </summary>
        public void CacheEffects()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    ((MeshTag)meshPart.Tag).CachedEffect = meshPart.Effect;
                }
            }
        }
        public void RestoreEffects()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Parts with no cached effect keep whatever effect they hold now.
                    if (((MeshTag)meshPart.Tag).CachedEffect != null)
                        meshPart.Effect = ((MeshTag)meshPart.Tag).CachedEffect;
                }
            }
        }
        #endregion
    }
}
