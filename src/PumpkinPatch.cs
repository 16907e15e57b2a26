/*
 * Loads a night pumpkin-field scene through the content pipeline and draws it each frame into the
 * depth-of-field targets owned by Game1. The constructor swaps the first mesh part of each loaded
 * model to a custom shader, first saving the texture from its imported BasicEffect in a
 * MeshTexture pair. Draw renders opaque geometry first: skybox, field, hay, pumpkins. It then
 * draws the flames and sign glow additively without depth writes, then the wind-animated
 * cornstalks and the ghost vortex. Finally it unbinds the targets and hands off to the
 * depth-of-field pass. Update only advances the vortex.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;

namespace PumpkinCarving
{
	/// <summary>
	/// Holds every asset of the scene and reads the content manager, graphics device, camera and
	/// pumpkin flicker through the Game1 passed in.
	/// </summary>
	public class PumpkinPatch
	{
		Model skybox;
		MeshTexture hay;
		Model signGlow;
		Model pumpkins;
		Texture pumpkinBRDF;
		Texture pumpkinTexture;
		MeshTexture flames;
		Effect fireEffect;
		Effect signEffect;
		Effect hayEffect;
		/// <summary>
		/// Each list entry pairs a mesh with its original texture, which would otherwise be lost
		/// once the mesh's effect is replaced.
		/// </summary>
		List<MeshTexture> patch;
		List<MeshTexture> patchTransparent;
		List<MeshTexture> cornstalks;
		Effect fieldEffect;
		Effect skyboxEffect;
		Effect cornEffect;
		Texture2D fieldBRDF;
		Texture2D nightSky;
		Game1 game;
		GhostVortex vortex;

		public PumpkinPatch (Game1 g)
		{
			game = g;
			Model patchModel = game.Content.Load<Model>("carvingField");
			Model patchModelTransparent = game.Content.Load<Model>("carvingTransparent");
			Model cornstalksModel = game.Content.Load<Model>("carvingCornstalks");
			Model hayModel = game.Content.Load<Model>("hayBale");

			pumpkinTexture=game.Content.Load<Texture2D>("pumpkin1_diffuse");
			pumpkinBRDF=game.Content.Load<Texture2D>("pumpkin_BRDF");

			skybox=game.Content.Load<Model>("skybox");
			fieldEffect=game.Content.Load<Effect>("BRDFEffectB");
			skyboxEffect=game.Content.Load<Effect>("SelfIllumEffect");
			cornEffect=game.Content.Load<Effect>("WindyEffect");
			// Only MeshParts[0] of each mesh gets the custom effect; any further parts keep
			// whatever effect they were loaded with.
			skybox.Meshes[0].MeshParts[0].Effect=skyboxEffect;

			hayEffect=game.Content.Load<Effect>("HayEffect");

			pumpkins=game.Content.Load<Model>("pumpkins");
			pumpkins.Meshes[0].MeshParts[0].Effect=fieldEffect;

			flames=new MeshTexture();
			flames.mesh=game.Content.Load<Model>("carvingFlames").Meshes[0];
			flames.texture=game.Content.Load<Texture2D>("flames");
			fireEffect=game.Content.Load<Effect>("FireEffect");
			flames.mesh.MeshParts[0].Effect=fireEffect;

			hay=new MeshTexture();
			hay.mesh=hayModel.Meshes[0];
			// The texture must be read before the next line replaces the effect, since the cast to
			// BasicEffect would then throw an InvalidCastException.
			hay.texture=((BasicEffect)hayModel.Meshes[0].MeshParts[0].Effect).Texture;
			hay.mesh.MeshParts[0].Effect=hayEffect;

			signGlow=game.Content.Load<Model>("carvingSignGlow");
			signEffect=game.Content.Load<Effect>("SelectEffect");
			signGlow.Meshes[0].MeshParts[0].Effect=signEffect;

			patch=new List<MeshTexture>();
			patchTransparent=new List<MeshTexture>();

			foreach(ModelMesh mesh in patchModel.Meshes)
			{
				MeshTexture mt=new MeshTexture();
				mt.mesh=mesh;
				// Assumes the imported effect is a BasicEffect; any other effect type makes this
				// cast throw.
				mt.texture=((BasicEffect)mesh.MeshParts[0].Effect).Texture;
				patch.Add(mt);
			}
			for (int i=0;i<patch.Count;i++)
			{
				// Every field mesh shares the single fieldEffect instance, so World has to be set
				// per mesh inside the draw loop.
				patch[i].mesh.MeshParts[0].Effect=fieldEffect;
			}
			foreach (ModelMesh mesh in patchModelTransparent.Meshes)
			{
				MeshTexture mt=new MeshTexture();
				mt.mesh=mesh;
				mt.texture=((BasicEffect)mesh.MeshParts[0].Effect).Texture;
				patchTransparent.Add(mt);
			}
			for (int i=0;i<patchTransparent.Count;i++)
			{
				patchTransparent[i].mesh.MeshParts[0].Effect=fieldEffect;
			}
			cornstalks=new List<MeshTexture>();
			foreach(ModelMesh mesh in cornstalksModel.Meshes)
			{
				MeshTexture mt=new MeshTexture();
				mt.mesh=mesh;
				mt.texture=((BasicEffect)mesh.MeshParts[0].Effect).Texture;
				cornstalks.Add(mt);
			}
			for (int i=0;i<cornstalks.Count;i++)
			{
				// Cornstalks share cornEffect, which Draw feeds time and wind values to animate
				// them.
				cornstalks[i].mesh.MeshParts[0].Effect=cornEffect;
			}
			fieldBRDF=game.Content.Load<Texture2D>("fieldBRDF");
			nightSky=game.Content.Load<Texture2D>("nightSky");

			vortex=new GhostVortex(game);
		}

		public void Update(GameTime gametime)
		{
			// Other motion in the scene comes from the time values passed to shaders in Draw.
			vortex.Update(gametime);
		}

		public void Draw(GameTime gameTime)
		{
			game.GraphicsDevice.RenderState.DepthBufferEnable=true;
			game.GraphicsDevice.RenderState.CullMode=CullMode.None;
			// Slot 0 receives colour and slot 1 depth, both owned by the dof object that reads
			// them after they are unbound below.
			game.GraphicsDevice.SetRenderTarget(0,Game1.game.dof.colorRT);
			game.GraphicsDevice.SetRenderTarget(1,Game1.game.dof.depthRT);
			skyboxEffect.Parameters["World"].SetValue(skybox.Meshes[0].ParentBone.Transform);
			skyboxEffect.Parameters["View"].SetValue(game.camera.View);
			skyboxEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			// The shaders sample textures from device slots rather than effect parameters, so slot
			// 0 (and slot 1 for BRDF lookups) is set before each draw.
			game.GraphicsDevice.Textures[0]=nightSky;
			skybox.Meshes[0].Draw();
			fieldEffect.Parameters["View"].SetValue(game.camera.View);
			fieldEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			// These light and BRDF values stay on fieldEffect and are also used by the pumpkins
			// drawn later with the same effect.
			fieldEffect.Parameters["light1"].SetValue(new Vector3(1,1,0.6f));
			fieldEffect.Parameters["light2"].SetValue(new Vector3(0.7f,-1,0.2f));
			fieldEffect.Parameters["light1Strength"].SetValue(1f);
			fieldEffect.Parameters["light2Strength"].SetValue(0.2f);
			fieldEffect.Parameters["brdfScale"].SetValue(0.25f);
			game.GraphicsDevice.Textures[1]=fieldBRDF;
			for (int i=0;i<patch.Count;i++)
			{
				fieldEffect.Parameters["World"].SetValue(patch[i].mesh.ParentBone.Transform);
				// Pushes the new World value to the effect before this mesh is drawn.
				fieldEffect.CommitChanges();
				game.GraphicsDevice.Textures[0]=patch[i].texture;
				patch[i].mesh.Draw();
			}
			for (int i=0;i<patchTransparent.Count;i++)
			{
				fieldEffect.Parameters["World"].SetValue(patchTransparent[i].mesh.ParentBone.Transform);
				fieldEffect.CommitChanges();
				game.GraphicsDevice.Textures[0]=patchTransparent[i].texture;
				patchTransparent[i].mesh.Draw();
			}
			hayEffect.Parameters["View"].SetValue(game.camera.View);
			hayEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			// The extra rotation of 1.57 radians, about a quarter turn around Z, is applied before
			// the bone transform.
			hayEffect.Parameters["World"].SetValue(Matrix.CreateRotationZ(1.57f)*hay.mesh.ParentBone.Transform);
			hayEffect.Parameters["LightPos"].SetValue(new Vector3(425,175,260));
			hayEffect.Parameters["LightRange"].SetValue(700f);
			// Makes the hay light follow the pumpkin's flicker, for example randLight 0.5 gives
			// 0.5*0.3+0.7 = 0.85.
			hayEffect.Parameters["LightPow"].SetValue(game.pumpkin.randLight*0.3f+0.7f);
			game.GraphicsDevice.Textures[0]=hay.texture;
			hay.mesh.Draw();

			game.GraphicsDevice.Textures[0]=pumpkinTexture;
			game.GraphicsDevice.Textures[1]=pumpkinBRDF;
			// Only World and the textures change here; View, Projection and the lights remain from
			// the patch pass, and slot 1 now holds the pumpkin BRDF.
			fieldEffect.Parameters["World"].SetValue(pumpkins.Meshes[0].ParentBone.Transform);
			pumpkins.Meshes[0].Draw();

			game.GraphicsDevice.RenderState.AlphaBlendEnable=true;
			// One/One blending adds source colour to what is already drawn, so flames and glow
			// only brighten the scene. With depth writes off they are still hidden behind nearer
			// geometry but never hide what is drawn after them.
			game.GraphicsDevice.RenderState.SourceBlend=Blend.One;
			game.GraphicsDevice.RenderState.DestinationBlend=Blend.One;
			game.GraphicsDevice.RenderState.DepthBufferWriteEnable=false;
			game.GraphicsDevice.RenderState.CullMode=CullMode.None;
			fireEffect.Parameters["View"].SetValue(game.camera.View);
			fireEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			fireEffect.Parameters["World"].SetValue(flames.mesh.ParentBone.Transform);
			// Multiplying by 8 runs the flame animation eight times faster than the sign's time
			// value below.
			fireEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds*8);
			game.GraphicsDevice.Textures[0]=flames.texture;
			flames.mesh.Draw();

			signEffect.Parameters["View"].SetValue(game.camera.View);
			signEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			signEffect.Parameters["World"].SetValue(signGlow.Meshes[0].ParentBone.Transform);
			signEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
			signGlow.Meshes[0].Draw();

			// Restores culling, depth writes and opaque drawing before the solid cornstalks.
			game.GraphicsDevice.RenderState.CullMode=CullMode.CullCounterClockwiseFace;
			game.GraphicsDevice.RenderState.DepthBufferWriteEnable=true;
			game.GraphicsDevice.RenderState.AlphaBlendEnable=false;
			cornEffect.Parameters["View"].SetValue(game.camera.View);
			cornEffect.Parameters["Projection"].SetValue(game.camera.Projection);
			cornEffect.Parameters["light1"].SetValue(new Vector3(-1,1,0.6f));
			cornEffect.Parameters["light2"].SetValue(new Vector3(0.7f,-1,0.2f));
			cornEffect.Parameters["light1Strength"].SetValue(1f);
			cornEffect.Parameters["light2Strength"].SetValue(0.2f);
			cornEffect.Parameters["brdfScale"].SetValue(0.25f);
			// Time, windScale and windStrength feed the effect loaded as "WindyEffect"; the same
			// Time value goes to every stalk, so they all share one animation clock.
			cornEffect.Parameters["Time"].SetValue((float)(gameTime.TotalGameTime.TotalSeconds));
			cornEffect.Parameters["windScale"].SetValue(0.004f);
			cornEffect.Parameters["windStrength"].SetValue(20);
			for (int i=0;i<cornstalks.Count;i++)
			{
				cornEffect.Parameters["World"].SetValue(cornstalks[i].mesh.ParentBone.Transform);
				cornEffect.CommitChanges();
				game.GraphicsDevice.Textures[0]=cornstalks[i].texture;
				cornstalks[i].mesh.Draw();
			}

			vortex.Draw(gameTime);

			// Unbinding both targets lets dof.Draw read the colour and depth just rendered.
			game.GraphicsDevice.SetRenderTarget(0,null);
			game.GraphicsDevice.SetRenderTarget(1,null);

			Game1.game.dof.Draw(gameTime,10);

			// Leaves depth testing on and counter-clockwise culling set for whatever draws after
			// this call.
			game.GraphicsDevice.RenderState.DepthBufferEnable=true;
			game.GraphicsDevice.RenderState.CullMode=CullMode.CullCounterClockwiseFace;
		}
	}

	/// <summary>
	/// A mesh with the texture taken from its imported effect, so that texture can be bound by hand
	/// once the effect is swapped.
	/// </summary>
	public class MeshTexture
	{
		public ModelMesh mesh;
		public Texture2D texture;
		public MeshTexture()
		{
		}
	}

	/// <summary>
	/// Three textured vertices plus a colour.
	/// </summary>
	public class Triangle
	{
		public UVVector3 a;
		public UVVector3 b;
		public UVVector3 c;
		public Color color;
		public Triangle(){}
	}

	public class UVVector3
	{
		public Vector3 position;
		public Vector2 uv;
		public Color color;

		/// <summary>
		/// The colour starts black in both constructors; only position and uv come from the caller.
		/// </summary>
		public UVVector3(Vector3 p,Vector2 u)
		{
			position=p;
			uv=u;
			color=Color.Black;
		}

		public UVVector3 ()
		{
			position=Vector3.Zero;
			uv=Vector2.Zero;
			color=Color.Black;
		}
	}
}
