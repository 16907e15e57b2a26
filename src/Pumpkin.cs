/*
 * Renders a carvable pumpkin and bakes its cut-out shapes into a texture that the shell shader
 * samples. Initialize creates the render targets and LoadContent loads models, effects, textures
 * and the candle, so both must run before Update or either draw method. Triangulate or
 * Triangulate2 fill the shared triangles list from the cutter's outlines, and drawUVProjection
 * flattens that list into the 2048×2048 projectedBuffer, which Draw and DrawSimple then bind to
 * texture slot 3. The depthDirty and first flags decide when updateBuffers re-renders the depth
 * and UV targets. Update and the draw calls advance two smoothed random light values,
 * candleStrength and randLight.
 */
namespace PumpkinCarving
{

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;

public class Pumpkin
{
    /// <summary>
    /// Sampler slots: Draw binds diffuse, normal and a BRDF texture to slots 0–2. The BRDF texture
    /// depends on the mode: pumpkinBRDF while carving, pumpkinMenuBRDF on the main menu,
    /// pumpkinNightBRDF in DrawSimple, and pumpkinInsideBRDF for the interior in DrawSimple.
    /// </summary>
    Texture2D pumpkinDiffuse, pumpkinInsideDiffuse, pumpkinNormal, pumpkinBRDF, pumpkinNightBRDF, pumpkinInsideBRDF, pumpkinMenuBRDF;

    /// <summary>
    /// Flicker level fed to the interior, slice and ray shaders. Update keeps it between about 0.2
    /// and 1.19 (see Update).
    /// </summary>
    public float candleStrength;

    Model pumpkin, pumpkinInside, pumpkinSlices, pumpkinStalk;

    /// <summary>
    /// Part of every world matrix here, including the depth, UV and projection passes, so a change
    /// only reaches the baked targets after they are redrawn.
    /// </summary>
    public Vector3 scale;

    public Effect effect, brdfEffect, depthEffect, compositeEffect, uvEffect;
    Effect sliceEffect, pumpkinInsideEffect;

    /// <summary>
    /// Screen-sized targets. PreserveContents keeps their pixels when another target is set, so
    /// depthBuffer and uvBuffer stay valid between the frames in which updateBuffers redraws them.
    /// </summary>
    public RenderTarget2D depthBuffer, normalBuffer, pumpkinBuffer, pumpkinAlpha, uvBuffer;

    /// <summary>
    /// Depth-stencil surface sized to the 2048×2048 projectedBuffer, which is larger than the
    /// screen. drawUVProjection swaps it in while rendering to that target.
    /// </summary>
    DepthStencilBuffer projectedDSB;
    public RenderTarget2D projectedBuffer;

    /// <summary>
    /// Set outside this class; Draw calls updateBuffers while depthDirty is set, and updateBuffers
    /// resets it.
    /// </summary>
    public bool depthDirty, depthDataDirty;

    Model pumpkinShadow;
    Texture2D pumpkinShadowTexture;

    Effect shadowEffect;

    Effect uvWriteEffect;

    Random rand = new Random();

    Game1 game;

    VertexDeclaration vertDec2;

    private Candle candle;

    /// <summary>
    /// Triangles in UV space, written by Triangulate/Triangulate2 and read by drawUVProjection and
    /// drawTriangles. Triangulate stores each UV as the position with z = 0.
    /// </summary>
    public List<Triangle> triangles = new List<Triangle>();

    Effect rayEffect;

    /// <summary>
    /// One triangle-strip array per cutout. generateRayVerts rebuilds the list on every DrawSimple
    /// call.
    /// </summary>
    List<VertexPositionColorTexture[]> rayVerts = new List<VertexPositionColorTexture[]>();

    /// <summary>
    /// Holds pattern1..pattern8 at indices 0..7. DrawSimple samples patterns[activePattern] instead
    /// of the baked projection when includedPattern is set.
    /// </summary>
    List<Texture2D> patterns = new List<Texture2D>();
    public bool includedPattern;
    public int activePattern;

    /// <summary>
    /// Smoothed random value: each step does r = r*0.9 + n*0.001 with n in 0..99, so it settles
    /// between 0 and 0.99. In Draw it becomes light1Strength = r*0.3 + 0.7, roughly 0.7 to 1.0.
    /// </summary>
    public float randLight = 1;

    /// <summary>
    /// Makes the first Draw or DrawSimple call bake the depth, UV and projection targets even when
    /// depthDirty was never set.
    /// </summary>
    bool first = true;

    /// <summary>
    /// Stores the game and resets scale only. No GPU resources exist until Initialize and
    /// LoadContent run.
    /// </summary>
    public Pumpkin(Game1 g)
    {
        game = g;
        scale = Vector3.One;
    }

    /// <summary>
    /// Sizes the screen targets from game.Resolution and matches the back buffer's multisample
    /// settings. A later change to the resolution does not resize them here.
    /// </summary>
    public void Initialize()
    {
        depthBuffer = new RenderTarget2D(game.GraphicsDevice, (int)game.Resolution.X, (int)game.Resolution.Y, 1, SurfaceFormat.Color, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
        normalBuffer = new RenderTarget2D(game.GraphicsDevice, (int)game.Resolution.X, (int)game.Resolution.Y, 1, SurfaceFormat.Rgba64, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
        pumpkinBuffer = new RenderTarget2D(game.GraphicsDevice, (int)game.Resolution.X, (int)game.Resolution.Y, 1, SurfaceFormat.Rgba64, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
        pumpkinAlpha = new RenderTarget2D(game.GraphicsDevice, (int)game.Resolution.X, (int)game.Resolution.Y, 1, SurfaceFormat.Rgba64, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
        uvBuffer = new RenderTarget2D(game.GraphicsDevice, (int)game.Resolution.X, (int)game.Resolution.Y, 1, SurfaceFormat.Vector2, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);

        // Fixed size, not tied to the screen, because this target is addressed by UV rather than
        // by screen position.
        projectedBuffer = new RenderTarget2D(game.GraphicsDevice, 2048, 2048, 1, SurfaceFormat.Rgba64, game.GraphicsDevice.PresentationParameters.MultiSampleType, game.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
        projectedDSB = new DepthStencilBuffer(game.GraphicsDevice, 2048, 2048, DepthFormat.Depth24Stencil8);

    }


    /// <summary>
    /// Expects each model to have at least one mesh with a part at index 0, since effects are
    /// assigned there directly.
    /// </summary>
    public void LoadContent()
    {
        rayEffect = game.Content.Load<Effect>("RayEffect");

        effect = game.Content.Load<Effect>("SimpleEffect");

        brdfEffect = game.Content.Load<Effect>("BRDFEffect");
        pumpkin = game.Content.Load<Model>("pumpkin1");
        pumpkinInside = game.Content.Load<Model>("pumpkin1_inside");
        pumpkinSlices = game.Content.Load<Model>("pumpkin1_slices");
        // Draw and DrawSimple repeat this assignment before drawing because updateBuffers switches
        // the same mesh part to depthEffect and then uvWriteEffect.
        pumpkin.Meshes[0].MeshParts[0].Effect = brdfEffect;
        pumpkinStalk = game.Content.Load<Model>("pumpkin1_stalk");
        pumpkinStalk.Meshes[0].MeshParts[0].Effect = brdfEffect;
        pumpkinDiffuse = game.Content.Load<Texture2D>("pumpkin1_diffuse");
        pumpkinInsideDiffuse = game.Content.Load<Texture2D>("pumpkin1inside_diffuse");
        pumpkinNormal = game.Content.Load<Texture2D>("pumpkin1_normal");
        pumpkinBRDF = game.Content.Load<Texture2D>("pumpkin_brdf");
        pumpkinMenuBRDF = game.Content.Load<Texture2D>("pumpkin_menubrdf");
        pumpkinNightBRDF = game.Content.Load<Texture2D>("pumpkin_nightbrdf");
        pumpkinInsideBRDF = game.Content.Load<Texture2D>("pumpkinInside_brdf");
        depthEffect = game.Content.Load<Effect>("Depth");
        uvWriteEffect = game.Content.Load<Effect>("UVWrite");

        compositeEffect = game.Content.Load<Effect>("Composite");

        uvEffect = game.Content.Load<Effect>("UVProject");
        sliceEffect = game.Content.Load<Effect>("SliceEffect");

        pumpkinInsideEffect = game.Content.Load<Effect>("PumpkinInsideEffect");

        pumpkinInside.Meshes[0].MeshParts[0].Effect = pumpkinInsideEffect;

        pumpkinShadow = game.Content.Load<Model>("pumpkinShadow");
        pumpkinShadowTexture = game.Content.Load<Texture2D>("pumpkinShadowTex");
        shadowEffect = game.Content.Load<Effect>("SelfIllumEffect");

        pumpkinShadow.Meshes[0].MeshParts[0].Effect = shadowEffect;

        // The candle is created here, so candle.Draw in both draw methods needs LoadContent to
        // have run.
        candle = new Candle(game);

        // Loop runs i = 1..8, loading names pattern1..pattern8 into list indices 0..7.
        for (int i = 1; i <= 8; ++i)
        {
            patterns.Add(game.Content.Load<Texture2D>("pattern" + i));
        }
    }

    public void Update(GameTime gameTime)
    {
        // Exponential smoothing toward a random target: s = s*0.95 + n*0.0005 + 0.01 with n in
        // 0..99. The steady state is (n*0.0005 + 0.01)/0.05, so n = 0 pulls toward 0.2 and n = 99
        // toward 1.19; the average n of 49.5 gives about 0.695.
        candleStrength = candleStrength * .95f + rand.Next(100) * .01f * .05f + .01f;
    }


    /// <summary>
    /// Carving view. Outside the main menu it refreshes the baked targets and draws the patch. It
    /// then draws the candle, shell, stalk, interior, slices and shadow, and leaves depth writes
    /// enabled.
    /// </summary>
    public void Draw(GameTime gameTime, Matrix worldMat)
    {
        if (game.guiMode != GuiMode.MainMenu)
        {
            game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Bakes depth/UV and the projection before anything else in this method renders, since
            // both calls retarget the device and set render target 0 back to null.
            if (first)
            {
                updateBuffers();
                drawUVProjection();
                first = false;
            }

            // updateBuffers clears depthDirty, so on the first frame this block does not repeat
            // the work just done.
            if (depthDirty)
            {
                updateBuffers();
            }

            // Re-bakes the projection each frame so slot 3 follows edits to triangles. While
            // storage is loading, the previous bake is kept.
            if (!game.storageManager.loading)
                drawUVProjection();

            game.patch.Draw(gameTime);
        }

        candle.Draw(gameTime, worldMat);

        // Colour blends by source alpha. The alpha channel uses One/InverseSourceAlpha, so
        // destination alpha accumulates coverage.
        game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        game.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.One;
        game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        game.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
        game.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;

        game.GraphicsDevice.Textures[0] = pumpkinDiffuse;
        game.GraphicsDevice.Textures[1] = pumpkinNormal;
        game.GraphicsDevice.Textures[2] = pumpkinBRDF;
        // Slot 3 holds the cut mask: the baked projection while carving, or the selected menu mask
        // with the menu BRDF on the main menu.
        if (game.guiMode != GuiMode.MainMenu)
            game.GraphicsDevice.Textures[3] = projectedBuffer.GetTexture();
        else
        {
            //read from masks rendertarget
            game.GraphicsDevice.Textures[2] = pumpkinMenuBRDF;
            game.GraphicsDevice.Textures[3] = game.mainMenu.pumpkinMasks[game.mainMenu.pMask];
        }

        brdfEffect.Parameters["View"].SetValue(game.camera.View);
        brdfEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        brdfEffect.Parameters["EyePos"].SetValue(game.camera.Position);
        // Row-vector order: mesh bone transform first, then scale, then the caller's world matrix.
        brdfEffect.Parameters["World"].SetValue(pumpkin.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * worldMat);


        brdfEffect.Parameters["specStrength"].SetValue(.5f);
        brdfEffect.Parameters["specColor"].SetValue(new Vector4(1, .95f, .85f, 1));

        if (game.guiMode != GuiMode.MainMenu)
        {
                // Same smoothing as described at the randLight field; it only advances in this
                // branch of Draw.
                randLight = randLight * 0.9f + rand.Next(100) * .01f * .1f;

           
                        brdfEffect.Parameters["light1"].SetValue(new Vector3(1, 1, .6f));
                                brdfEffect.Parameters["light2"].SetValue(new Vector3(-.7f, -1, .2f));
                        brdfEffect.Parameters["light1Strength"].SetValue(randLight * 0.3f + 0.7f);

            brdfEffect.Parameters["light2Strength"].SetValue(0.2f);
        }
        else
        {
            // (0, 0.5, 1) normalizes to about (0, 0.447, 0.894). light2 is not set in this branch,
            // so it keeps its last value, but light2Strength is 0.
            Vector3 lightDir = new Vector3(0, .5f, 1);
            lightDir.Normalize();

            brdfEffect.Parameters["light1"].SetValue(lightDir);
            brdfEffect.Parameters["light1Strength"].SetValue(1f);
            brdfEffect.Parameters["light2Strength"].SetValue(0);
        }
        brdfEffect.Parameters["brdfScale"].SetValue(1f);

        // Pushes the new parameter values before ModelMesh.Draw applies the effect for this mesh.
        brdfEffect.CommitChanges();
        // Reassigned because updateBuffers may have left uvWriteEffect on this part.
        pumpkin.Meshes[0].MeshParts[0].Effect = brdfEffect;
        pumpkin.Meshes[0].Draw();

        // The stalk reuses the shell's effect state and only needs its own world matrix.
        brdfEffect.Parameters["World"].SetValue(pumpkinStalk.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * worldMat);
        brdfEffect.CommitChanges();
        pumpkinStalk.Meshes[0].Draw();

        pumpkinInsideEffect.Parameters["World"].SetValue(pumpkinSlices.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * worldMat);
        pumpkinInsideEffect.Parameters["View"].SetValue(game.camera.View);
        pumpkinInsideEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        pumpkinInsideEffect.Parameters["EyePos"].SetValue(game.camera.Position);
        // Packs the slices mesh's bounding-sphere centre Z and radius into one vector. The slice
        // and ray effects get the same value.
        pumpkinInsideEffect.Parameters["HeightRange"].SetValue(new Vector2(pumpkinSlices.Meshes[0].BoundingSphere.Center.Z, pumpkinSlices.Meshes[0].BoundingSphere.Radius));
        pumpkinInsideEffect.Parameters["Center"].SetValue(new Vector3(0, 50, 0));
        pumpkinInsideEffect.Parameters["Candle"].SetValue(candleStrength);

        game.GraphicsDevice.Textures[0] = pumpkinInsideDiffuse;
        pumpkinInsideEffect.CommitChanges();

        pumpkinInside.Meshes[0].MeshParts[0].Effect = pumpkinInsideEffect;
        // Opposite winding to the slices pass below, which sets CullCounterClockwiseFace back.
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        pumpkinInside.Meshes[0].Draw();

        sliceEffect.Parameters["World"].SetValue(pumpkinSlices.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * worldMat);
        sliceEffect.Parameters["View"].SetValue(game.camera.View);
        sliceEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        sliceEffect.Parameters["EyePos"].SetValue(game.camera.Position);
        sliceEffect.Parameters["HeightRange"].SetValue(new Vector2(pumpkinSlices.Meshes[0].BoundingSphere.Center.Z, pumpkinSlices.Meshes[0].BoundingSphere.Radius));
        sliceEffect.Parameters["Center"].SetValue(new Vector3(0, 50, 0));
        sliceEffect.Parameters["Darken"].SetValue(1f);
        sliceEffect.Parameters["Candle"].SetValue(candleStrength);

        pumpkinSlices.Meshes[0].MeshParts[0].Effect = sliceEffect;
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        sliceEffect.CommitChanges();
        pumpkinSlices.Meshes[0].Draw();


        // The shadow is drawn after the solid meshes with depth writes off, so it blends over them
        // without blocking later draws. Depth writes are re-enabled at the end.
        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
        game.GraphicsDevice.RenderState.AlphaBlendEnable = true;

        // The Z translation is applied before the bone transform, so the offset is in the shadow
        // mesh's own space.
        shadowEffect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(0, 0, .06f)) *  pumpkinShadow.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * worldMat);
        shadowEffect.Parameters["View"].SetValue(game.camera.View);
        shadowEffect.Parameters["Projection"].SetValue(game.camera.Projection);

        game.GraphicsDevice.Textures[0] = pumpkinShadowTexture;

        pumpkinShadow.Meshes[0].Draw();



        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
    }

    /// <summary>
    /// Night-scene drawing. The first call only bakes the targets and returns without drawing.
    /// Later calls draw the shadow, candle, shell, stalk, interior and slices, then additive light
    /// rays from each cutout outline.
    /// </summary>
    public void DrawSimple(GameTime gameTime, Matrix mat)
    {
        game.GraphicsDevice.RenderState.DepthBufferEnable = true;

        if (first)
        {
            // Both render-target slots are reset to the back buffer before updateBuffers and
            // drawUVProjection retarget slot 0.
            game.GraphicsDevice.SetRenderTarget(0, null);
            game.GraphicsDevice.SetRenderTarget(1, null);
            updateBuffers();
            drawUVProjection();
            first = false;
            return;
        }

        // Advanced on every non-first call; the shell's light1Strength below comes from witchScene
        // instead.
        randLight = randLight * 0.9f + rand.Next(100) * .01f * .1f;

        game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        // The shadow is skipped only when scene 1 is active and the mode is Showoff together.
        if (game.useScene != 1 || game.guiMode != GuiMode.Showoff)
        {
        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;


        shadowEffect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(0, 0, .06f)) * pumpkinShadow.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * mat);
        shadowEffect.Parameters["View"].SetValue(game.camera.View);
        shadowEffect.Parameters["Projection"].SetValue(game.camera.Projection);

        game.GraphicsDevice.Textures[0] = pumpkinShadowTexture;

        pumpkinShadow.Meshes[0].Draw();

        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }
        candle.Draw(gameTime, mat);

        game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        game.GraphicsDevice.Textures[0] = pumpkinDiffuse;
        game.GraphicsDevice.Textures[1] = pumpkinNormal;
        game.GraphicsDevice.Textures[2] = pumpkinNightBRDF;
        // A preset pattern replaces the carved projection as the mask when includedPattern is set;
        // activePattern must be 0..7.
        if (includedPattern)
            game.GraphicsDevice.Textures[3] = patterns[activePattern];
        else
            game.GraphicsDevice.Textures[3] = projectedBuffer.GetTexture();

        brdfEffect.Parameters["View"].SetValue(game.camera.View);
        brdfEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        brdfEffect.Parameters["EyePos"].SetValue(game.camera.Position);
        Matrix world = pumpkin.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * mat;
        brdfEffect.Parameters["World"].SetValue(world);
        // WorldInt receives the same matrix as World.
        brdfEffect.Parameters["WorldInt"].SetValue(world);
        brdfEffect.Parameters["specStrength"].SetValue(.3f);
        brdfEffect.Parameters["specColor"].SetValue(new Vector4(.5f, .55f, .6f, 1));
        brdfEffect.Parameters["light1"].SetValue(new Vector3(100, 0, 500));
        brdfEffect.Parameters["light2"].SetValue(new Vector3(.7f, 1, -.2f));
        brdfEffect.Parameters["light1Strength"].SetValue(Game1.game.witchScene.randLight1);
        brdfEffect.Parameters["light2Strength"].SetValue(.2f);
        brdfEffect.Parameters["brdfScale"].SetValue(1f);

        brdfEffect.CommitChanges();
        pumpkin.Meshes[0].MeshParts[0].Effect = brdfEffect;
        pumpkin.Meshes[0].Draw();

        brdfEffect.Parameters["World"].SetValue(pumpkinStalk.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * mat);
        brdfEffect.CommitChanges();
        pumpkinStalk.Meshes[0].Draw();

        // The interior reuses brdfEffect with the interior diffuse and BRDF, scaled by the
        // flicker: candleStrength 0.2..1.19 gives brdfScale 0.45..1.44 and light1Strength
        // 0.2..1.19.
        game.GraphicsDevice.Textures[0] = pumpkinInsideDiffuse;
        brdfEffect.Parameters["light1Strength"].SetValue(1 * candleStrength);
        brdfEffect.Parameters["light2Strength"].SetValue(.2f * candleStrength);
        brdfEffect.Parameters["brdfScale"].SetValue(candleStrength + .25f);

        brdfEffect.CommitChanges();

        game.GraphicsDevice.Textures[2] = pumpkinInsideBRDF;

        pumpkinInside.Meshes[0].MeshParts[0].Effect = brdfEffect;
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        pumpkinInside.Meshes[0].Draw();

        sliceEffect.Parameters["World"].SetValue(pumpkinSlices.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale) * mat);
        sliceEffect.Parameters["View"].SetValue(game.camera.View);
        sliceEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        sliceEffect.Parameters["EyePos"].SetValue(game.camera.Position);
        sliceEffect.Parameters["HeightRange"].SetValue(new Vector2(pumpkinSlices.Meshes[0].BoundingSphere.Center.Z, pumpkinSlices.Meshes[0].BoundingSphere.Radius));
        sliceEffect.Parameters["Center"].SetValue(new Vector3(0, 50, 0));
        // Half the Darken value used in Draw.
        sliceEffect.Parameters["Darken"].SetValue(.5f);
        sliceEffect.Parameters["Candle"].SetValue(candleStrength);

        game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        pumpkinSlices.Meshes[0].MeshParts[0].Effect = sliceEffect;
        sliceEffect.CommitChanges();
        pumpkinSlices.Meshes[0].Draw();


        // Rays are rebuilt from the current cutouts on every call, so they follow edits without
        // extra bookkeeping.
        generateRayVerts();

        game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        // Additive One/One blending with depth writes off lets overlapping rays add brightness
        // without hiding each other. The depth test still hides rays behind the shell.
        game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
        game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

        for (int i = 0; i < rayVerts.Count; ++i)
        {
            // A strip of N vertices gives N-2 triangles. generateRayVerts makes at least 8
            // vertices per array, because outlines with fewer than 2 segments are skipped.
            if (rayVerts[i].Length >= 3)
            {
                // Parameters are set after the pass begins, so CommitChanges is what sends them to
                // the device.
                rayEffect.Begin();
                rayEffect.Techniques[0].Passes[0].Begin();
                rayEffect.Parameters["World"].SetValue(Matrix.CreateScale(scale) * mat);
                rayEffect.Parameters["View"].SetValue(game.camera.View);
                rayEffect.Parameters["Projection"].SetValue(game.camera.Projection);
                rayEffect.Parameters["HeightRange"].SetValue(new Vector2(pumpkinSlices.Meshes[0].BoundingSphere.Center.Z, pumpkinSlices.Meshes[0].BoundingSphere.Radius));
                rayEffect.Parameters["Center"].SetValue(new Vector3(0, 50, 0));
                rayEffect.Parameters["Darken"].SetValue(.5f);
                rayEffect.Parameters["Candle"].SetValue(candleStrength);
                rayEffect.CommitChanges();
                game.GraphicsDevice.VertexDeclaration = vertDec2;
                game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, rayVerts[i], 0, rayVerts[i].Length - 2);

                rayEffect.Techniques[0].Passes[0].End();
                rayEffect.End();
            }
        }

        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

        // Leaves CullClockwiseFace set for whatever draws next.
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
    }

    /// <summary>
    /// Draws the shell from the current camera twice, each time onto a target cleared to white:
    /// Depth into depthBuffer (with the camera's FarClip) and UVWrite into uvBuffer. The world
    /// matrix holds only the bone transform and scale, without the caller's world matrix. The mesh
    /// part is left with uvWriteEffect, and depthDirty is cleared.
    /// </summary>
    public void updateBuffers()
    {

        game.GraphicsDevice.SetRenderTarget(0, depthBuffer);
        game.GraphicsDevice.Clear(Color.White);

        depthEffect.Parameters["World"].SetValue(pumpkin.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale));
        depthEffect.Parameters["View"].SetValue(game.camera.View);
        depthEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        depthEffect.Parameters["FarClip"].SetValue(game.camera.FarPlane);
        game.GraphicsDevice.Textures[0] = pumpkinNormal;
        pumpkin.Meshes[0].MeshParts[0].Effect = depthEffect;
        depthEffect.CommitChanges();
        pumpkin.Meshes[0].Draw();

        // Render target 0 goes back to the back buffer before the next target is bound.
        game.GraphicsDevice.SetRenderTarget(0, null);


        game.GraphicsDevice.SetRenderTarget(0, uvBuffer);
        game.GraphicsDevice.Clear(Color.White);

        uvWriteEffect.Parameters["World"].SetValue(pumpkin.Meshes[0].ParentBone.Transform * Matrix.CreateScale(scale));
        uvWriteEffect.Parameters["View"].SetValue(game.camera.View);
        uvWriteEffect.Parameters["Projection"].SetValue(game.camera.Projection);
        game.GraphicsDevice.Textures[0] = pumpkinNormal;
        pumpkin.Meshes[0].MeshParts[0].Effect = uvWriteEffect;
        uvWriteEffect.CommitChanges();
        pumpkin.Meshes[0].Draw();

        game.GraphicsDevice.SetRenderTarget(0, null);

        depthDirty = false;

    }

    /// <summary>
    /// Flattens triangles into a vertex array and draws it into projectedBuffer after clearing it
    /// to white. View and projection are identity, so positions reach uvEffect changed only by
    /// scale. The device's depth-stencil buffer and render target are restored on both exit paths.
    /// </summary>
    public void drawUVProjection()
    {
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        if (vertDec2 == null)
            vertDec2 = new VertexDeclaration(game.GraphicsDevice, VertexPositionColorTexture.VertexElements);

        // Three vertices per triangle: triangle i fills slots 3i..3i+2, so 2 triangles give 6
        // vertices.
        VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[triangles.Count * 3];
        // Any exception while copying is caught, and the remaining slots keep their default
        // values.
        try
        {
            for (int i = 0; i < triangles.Count; ++i)
            {
                int j = i * 3;
                vertices[j].Position = triangles[i].a.position;
                vertices[j + 1].Position = triangles[i].b.position;
                vertices[j + 2].Position = triangles[i].c.position;

                vertices[j].Color = triangles[i].color;
                vertices[j + 1].Color = triangles[i].color;
                vertices[j + 2].Color = triangles[i].color;

                vertices[j].TextureCoordinate = triangles[i].a.uv;
                vertices[j + 1].TextureCoordinate = triangles[i].b.uv;
                vertices[j + 2].TextureCoordinate = triangles[i].c.uv;
            }
        }
        catch (Exception e) { }

        // Keeps the caller's depth-stencil buffer so it can be put back after rendering into the
        // larger target.
        DepthStencilBuffer dsb2 = game.GraphicsDevice.DepthStencilBuffer;
        game.GraphicsDevice.DepthStencilBuffer = projectedDSB;

        game.GraphicsDevice.SetRenderTarget(0, projectedBuffer);
        game.GraphicsDevice.Clear(Color.White);

        // With no triangles, the target stays plain white and the saved state is restored before
        // returning.
        if (vertices.Length < 3)
        {
            game.GraphicsDevice.SetRenderTarget(0, null);
            game.GraphicsDevice.DepthStencilBuffer = dsb2;
            return;
        }

        uvEffect.Begin();
        uvEffect.Techniques[0].Passes[0].Begin();
        uvEffect.Parameters["World"].SetValue(Matrix.Identity * Matrix.CreateScale(scale));
        uvEffect.Parameters["View"].SetValue(Matrix.Identity);
        uvEffect.Parameters["Projection"].SetValue(Matrix.Identity);
        uvEffect.CommitChanges();
        game.GraphicsDevice.VertexDeclaration = vertDec2;
        // Primitive count is the triangle count, not the vertex count.
        game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, vertices, 0, triangles.Count);
        uvEffect.Techniques[0].Passes[0].End();
        uvEffect.End();

        game.GraphicsDevice.SetRenderTarget(0, null);


        game.GraphicsDevice.DepthStencilBuffer = dsb2;
    }

    /// <summary>
    /// Builds the same vertex array as drawUVProjection. It draws it with SimpleEffect and the
    /// camera's view and projection into whatever render target is current.
    /// </summary>
    public void drawTriangles()
    {
        game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        if (vertDec2 == null)
            vertDec2 = new VertexDeclaration(game.GraphicsDevice, VertexPositionColorTexture.VertexElements);

        VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[triangles.Count * 3];
        for (int i = 0; i < triangles.Count; ++i)
        {
            int j = i * 3;
            vertices[j].Position = triangles[i].a.position;
            vertices[j + 1].Position = triangles[i].b.position;
            vertices[j + 2].Position = triangles[i].c.position;

            vertices[j].Color = triangles[i].color;
            vertices[j + 1].Color = triangles[i].color;
            vertices[j + 2].Color = triangles[i].color;

            vertices[j].TextureCoordinate = triangles[i].a.uv;
            vertices[j + 1].TextureCoordinate = triangles[i].b.uv;
            vertices[j + 2].TextureCoordinate = triangles[i].c.uv;
        }

        effect.Begin();
        effect.Techniques[0].Passes[0].Begin();
        effect.Parameters["World"].SetValue(Matrix.CreateScale(scale));
        effect.Parameters["View"].SetValue(game.camera.View);
        effect.Parameters["Projection"].SetValue(game.camera.Projection);
        effect.CommitChanges();
        game.GraphicsDevice.VertexDeclaration = vertDec2;
        game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, vertices, 0, triangles.Count);
        effect.Techniques[0].Passes[0].End();
        effect.End();
    }

    /// <summary>
    /// Triangulates cutout id into UV-space triangles. An id of -1 clears the list; 0 clears and
    /// then adds; other ids append. Callers rebuilding every cutout therefore start at 0.
    /// </summary>
    public void Triangulate(int id)
    {
        if (id == -1)
        {
            triangles.Clear();
            return;
        }

        if (id == 0)
            triangles.Clear();

        List<UVVector3> points = game.cutter.cutouts[id].getUVPoints();

        List<Vector3> pointList = new List<Vector3>();
        // Each UV becomes a 3D point with z = 0 so the Polygon type can take it.
        for (int i = 0; i < points.Count; ++i)
            pointList.Add(new Vector3(points[i].uv, 0));

        // Outlines with fewer than 3 points add no triangles.
        if (pointList.Count > 2)
        {
            Polygon poly = new Polygon(pointList);
            List<Vector3[]> triList = Triangulation2D.Triangulate(poly);
            Triangle tempTri;
            for (int i = 0; i < triList.Count; i++)
            {
                // Entries without exactly three points are skipped.
                if (triList[i].Length == 3)
                {
                    tempTri = new Triangle();
                    // Position and UV hold the same coordinates, so drawUVProjection places each
                    // triangle at its UV location.
                    tempTri.a = new UVVector3(triList[i][0], new Vector2(triList[i][0].X, triList[i][0].Y));
                    tempTri.b = new UVVector3(triList[i][1], new Vector2(triList[i][1].X, triList[i][1].Y));
                    tempTri.c = new UVVector3(triList[i][2], new Vector2(triList[i][2].X, triList[i][2].Y));
                    // Black triangles on the white cleared projection mark the cut-out areas.
                    tempTri.color = Color.Black;
                    triangles.Add(tempTri);
                }
            }
        }
    }


    /// <summary>
    /// For each cutout, builds a strip that alternates an outline point (texture coordinate 1) with
    /// the same point pushed `length` units directly away from lightSource (texture coordinate 0).
    /// The strip starts at segment 0's start, follows each segment's end, and repeats the first
    /// pair to close the loop.
    /// </summary>
    public void generateRayVerts()
    {
        rayVerts.Clear();
        // Same point as the Center parameter given to the slice and ray effects.
        Vector3 lightSource = new Vector3(0, 50, 0);

        float length = 10;

        for (int i = 0; i < game.cutter.cutouts.Count; ++i)
        {
            Cutout c = game.cutter.cutouts[i];

            List<LineSegment> segs = c.segments;
            if (segs.Count < 2)
                continue;

            // Two vertices for the start point, two per segment end, and two closing copies. For 3
            // segments that is 10 vertices, or 8 strip triangles.
            VertexPositionColorTexture[] verts = new VertexPositionColorTexture[c.segments.Count * 2 + 4];

            Vector3 tempDir = segs[0].start.position - lightSource;
            tempDir.Normalize();

            verts[0].Position = segs[0].start.position;
            verts[1].Position = segs[0].start.position + tempDir * length;
            verts[0].TextureCoordinate = Vector2.One;
            verts[1].TextureCoordinate = Vector2.Zero;
            verts[0].Color = Color.Orange;
            verts[1].Color = Color.Orange;

            for (int j = 0; j < segs.Count; ++j)
            {
                // Segment j's end lands at slots 2j+2 and 2j+3, after the start pair at slots 0–1.
                int vertLoc = j * 2 + 2;

                tempDir = segs[j].end.position - lightSource;
                tempDir.Normalize();


                verts[vertLoc].Position = segs[j].end.position;
                verts[vertLoc + 1].Position = segs[j].end.position + tempDir * length;
                verts[vertLoc].TextureCoordinate = Vector2.One;
                verts[vertLoc + 1].TextureCoordinate = Vector2.Zero;
                verts[vertLoc].Color = Color.Orange;
                verts[vertLoc + 1].Color = Color.Orange;
            }
            // Copying the first pair into the last two slots joins the strip back to its start.
            verts[verts.Length - 2] = verts[0];
            verts[verts.Length - 1] = verts[1];

            rayVerts.Add(verts);
        }

    }


    /// <summary>
    /// Ear clipping on cutout id's points using their X/Y positions. While more than 3 points
    /// remain, it finds an ear (a, b, c), records it, removes b, and repeats; the last 3 points
    /// form the final triangle. An id of 0 clears the list first, and fewer than 3 points add
    /// nothing.
    /// </summary>
    public void Triangulate2(int id)
    {
        if (id == 0)
            triangles.Clear();

        List<UVVector3> pointList = game.cutter.cutouts[id].getUVPoints();
        int next = pointList.Count;

        if (next < 3)
            return;
        
        Triangle tempTri = new Triangle();
        while (next > 3)
        {
            int j = 0;
            int stop = 0;
            UVVector3 a = new UVVector3();
            UVVector3 b = new UVVector3();
            UVVector3 c = new UVVector3();
            while (stop == 0)
            {
                a = pointList[j];
                b = pointList[(j + 1) % next];
                c = pointList[(j + 2) % next];

                //see if middle of (a + b + c)/3 is inside the contour

                float avgX = (a.position.X + b.position.X + c.position.X) / 3;
                // Ray-casting parity test: count outline edges that cross the horizontal line
                // through the centroid to its left. For a square (0,0),(2,0),(2,2),(0,2), the
                // first centroid is (4/3, 2/3), and only edge (0,2)-(0,0) crosses at x = 0 < 4/3,
                // so the count is 1 and the point is inside.
                float avgY = (a.position.Y + b.position.Y + c.position.Y) / 3;
                int count = 0;
                for (int i = 0; i < next; ++i)
                {
                    float x1 = pointList[i].position.X;
                    float y1 = pointList[i].position.Y;
                    float x2 = pointList[(i + 1) % next].position.X;
                    float y2 = pointList[(i + 1) % next].position.Y;

                    // Endpoints lie strictly on opposite sides of avgY, which also guarantees y2 ≠
                    // y1 for the division below.
                    if ((y1 - avgY) * (y2 - avgY) < 0)
                    {
                        float segX = x1 + (x2 - x1) * (avgY - y1) / (y2 - y1);
                        if (segX < avgX)
                            count++;
                    }
                }
                // An odd crossing count means the centroid is inside, so the ear is kept unless
                // diagonal a–c crosses the outline.
                if (count % 2 == 1)
                {
                    float aX = a.position.X;
                    float aY = a.position.Y;
                    float x2 = c.position.X;
                    float y2 = c.position.Y;

                    float dirX = x2 - aX;
                    float dirY = y2 - aY;

                    stop = 1;

                    // Walks the outline from c through the points after it, treating each
                    // consecutive pair as an edge.
                    int index = (j + 3) % next;

                    while (index != j)
                    {
                        float px = pointList[index].position.X;
                        float py = pointList[index].position.Y;

                        float pdirX = px - x2;
                        float pdirY = py - y2;


                        // Skips the test only when the edge starts at a and has the same direction
                        // as the diagonal.
                        if (dirX != pdirX || (aX != x2 || dirY != pdirY || aY != y2))
                        {
                            // Solves a + t2·dir = prev + t1·pdir: the X equation gives t1 = (aX -
                            // x2 + t2·dirX)/pdirX, and substituting into Y gives t2. A crossing
                            // strictly inside the diagonal (0 < t2 < 1) and within the edge (0 ≤
                            // t1 ≤ 1) rejects the ear.
                            float t2 = (y2 - aY + pdirY * (aX - x2) / pdirX) / (dirY - dirX * pdirY / pdirX);
                            float t1 = (aX - x2 + t2 * dirX) / pdirX;
                            if (t2 > 0 && t2 < 1 && t1 >= 0 && t1 <= 1)
                                stop = 0;
                        }
                        x2 = px;
                        y2 = py;
                        index = (index + 1) % next;
                    }
                }
                // Try the next start index. If j wraps to 0 with no ear found, the loop ends and
                // the last candidate tested is clipped anyway.
                if (stop == 0)
                {
                    j = (j + 1) % next;
                    if (j == 0)
                        break;
                }
            }
            tempTri = new Triangle();
            tempTri.a = a;
            tempTri.b = b;
            tempTri.c = c;
            // Removing the ear tip shrinks the outline, and next is decremented to match.
            pointList.Remove(b);
            
            triangles.Add(tempTri);
            next--;
        }


        // The three points left after clipping form the final triangle.
        tempTri = new Triangle();
        tempTri.a = pointList[0];
        tempTri.b = pointList[1];
        tempTri.c = pointList[2];
        triangles.Add(tempTri);
  
    }

}
}
