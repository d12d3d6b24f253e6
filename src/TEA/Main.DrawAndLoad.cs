/*
 * Renders each frame into an offscreen scene target, choosing what to draw from current_state,
 * then post-processes that target onto the screen. It also loads and releases the content for
 * maps, battles, the party, skills and the starship minigame. Draw's state checks are independent,
 * so Explore, Menu and Elevator each fall into several blocks and layer overlays over the 3D map.
 * The loaders share one pattern: for each object whose model is still null, load its model and
 * sprite sheet, then cut every animation frame into its own texture. map_content is replaced on
 * each LoadMap, battle_content holds enemy assets, and Content holds the rest.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion
using StarCross;

namespace TEA
{
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        

        /// <summary>
        /// Called once per frame by the XNA game loop. The state blocks below are separate ifs, not
        /// an else chain, and their order is the drawing order, so later blocks paint over earlier
        /// ones.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Until SetRenderTarget(0, null) near the end, all drawing lands in
            // render.sceneRenderTarget rather than on the screen; ApplyPostprocess then presents
            // it.
            device.SetRenderTarget(0, render.sceneRenderTarget);

            //	Setup drawing device and clear the screen
			graphics.GraphicsDevice.Clear(Color.Black);
			
			// Depth testing is needed for the 3D map and models. Wrap addressing lets texture
			// coordinates outside 0..1 tile, and unbinding texture 0 clears whatever was left on
			// the first sampler.
			graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
			graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
			graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
			graphics.GraphicsDevice.Textures[0] = null;
			// With culling off, both faces of every triangle are drawn, so flat sprite quads stay
			// visible from either side of the camera.
			graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

			//	Start the alpha blending for rendering
			device.RenderState.AlphaBlendEnable = true;
			// Colour ends up as src*srcAlpha + dst*(1-srcAlpha): a red texel with alpha 0.25 over
			// blue gives 0.25 red plus 0.75 blue. Alpha itself is src*1 + dst*(1-srcAlpha).
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.AlphaSourceBlend = Blend.One;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			device.RenderState.BlendFunction = BlendFunction.Add;
			device.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;

			//	Remove black outline around objects
			//	and empty textures
			device.RenderState.AlphaTestEnable = true;
			// Only pixels whose alpha is above zero pass, so fully transparent texels are
			// discarded and write neither colour nor depth. This keeps them from hiding geometry
			// drawn later behind them.
			device.RenderState.AlphaFunction = CompareFunction.Greater;
			device.RenderState.ReferenceAlpha = 0;

            //Title Screen Material
            if (current_state == GameState.Start)
            {
                // Begin() with no arguments uses default alpha-blended sprite drawing and does not
                // restore device state on End.
                batch.Begin();
                font.Draw(batch, font.large, "Press Space", new Vector2(224, 256));
                batch.End();  
            }
            
            // Menu and Elevator draw the world first, so their panels, drawn by later blocks in
            // the same frame, sit on top of it.
            if (current_state == GameState.Explore || current_state == GameState.Menu || current_state == GameState.Elevator)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
                batch.End();

                // Only the first party member is passed to the map and drawn in the world.
                map.Draw(graphics, device, this.players[0]);
                players[0].Draw(batch, graphics, device, "Toon");
            }

            // Load Screen Material

            if (current_state == GameState.Load)
            {
                // Visible load screens are drawn in list order, so later entries cover earlier
                // ones where they overlap.
                batch.Begin(SpriteBlendMode.AlphaBlend);
                foreach (StarCross.LoadScreen l in load_screens)
                {
                    if (l.isVisible == true)
                    {
                        l.Draw(batch);
                    }
                }
                batch.End();
            }
            
            // The Start screen's prompt is drawn above; the title menu is drawn here.
            if (current_state == GameState.Title)
            {
                batch.Begin();
                title.Draw(batch, font, cursor, window, files);
                batch.End();
            }
            if (current_state == GameState.Menu)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend);
                
				menu.Draw(batch, window, font, cursor, players, items, equips, techs, magicks, player_handler, files, event_handle);
                batch.End();
            }
            if (current_state == GameState.Shop)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend);
                // The shop is the only overlay here given gameTime, and it also receives the menu
                // object.
                shop.Draw(batch, gameTime, font, menu, cursor, items, equips, players);
                batch.End();
            }
            if (current_state == GameState.Transition)
            {
                // The transition is drawn with the device directly, and no sprite batch is opened
                // around it.
                transition.Draw(device);
            }

            if (current_state == GameState.Elevator)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend);
                elevator.Draw(batch, menu, font, cursor);
                batch.End();
            }

            if (current_state == GameState.Explore)
            {
                // SaveState makes End restore the device state that Begin changed, so the 3D
                // settings made at the top of Draw survive this batch.
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                // Origin (48,48) is the centre of the 96x96 source, so the compass spins about its
                // centre by camera_angle radians, and the rectangle's position marks that centre:
                // it covers x 80..176 and y 336..432 on screen.
                batch.Draw(map.compass, new Rectangle(128, 384, 96, 96), new Rectangle(0, 0, 96, 96), Color.White, players[0].camera_angle, new Vector2(48,48), SpriteEffects.None, 0);
				// Deferred sorting draws in call order, so the scene overlay lands on top of the
				// compass.
				if (scene.on == true)
				{
				
				scene.Draw(batch, font, window);
				}
				
				
                batch.End();
				
				
				
            }
            if (current_state == GameState.Battle)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
                batch.End();
                batch.Begin(SpriteBlendMode.AlphaBlend);
                battle.Draw(batch, window, font, players, enemies, items, techs, magicks, statusEffects, cursor);
                batch.End();
            }

            if (current_state == GameState.MiniGame)
            {
                // Only the StarShip game draws its 3D view. The scene overlay and the score/AP
                // text below are drawn for any currentGame and always read miniGameStarShip.
                if (currentGame == CurrentGame.StarShip)
                {
                    miniGameStarShip.Draw(this.batch, this.graphics, this.device, this.battle, this.font, this.players);
                }
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                if (scene.on == true)
                {

                    scene.Draw(batch, font, window);
                }
                // The two HUD lines sit 48 pixels apart; the second shows current over maximum,
                // for example "Ap: 7/10".
                font.Draw(batch, font.medium, 32, 384, "Sp: " + miniGameStarShip.score, font.color);
                font.Draw(batch, font.medium, 32, 432, "Ap: " + miniGameStarShip.playerControls.hp + "/" + miniGameStarShip.playerControls.max_hp, font.color);
                batch.End();
            }

            // GameOver and Finish only draw text; the Esc prompt is just a label drawn at (128,
            // 288).
            if (current_state == GameState.GameOver)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                font.Draw(batch, font.xLarge, "Game Over", new Vector2(128, 160));
                font.Draw(batch, font.large, "And So The Tale Ends...", new Vector2(160, 224));
                font.Draw(batch, font.medium, "Press Esc to Return to Title Screen", new Vector2(128, 288));
                batch.End();
            }

            if (current_state == GameState.Finish)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                font.Draw(batch, font.xLarge, "The End...", new Vector2(128, 160));
                font.Draw(batch, font.medium, "Press Esc to Return to Title Screen", new Vector2(128, 288));
                batch.End();
            }
            
            
            batch.Begin();
            batch.End();
			
			

            if (current_state == GameState.Credits) {
                batch.Begin(SpriteBlendMode.AlphaBlend);
                credits.Draw(batch, font.large, device);
                batch.End();
            }

			if (current_state == GameState.WorldMap)
			{
				batch.Begin(SpriteBlendMode.AlphaBlend);
				worldmap.Draw(batch, font, window, cursor);
				batch.End();
			}
			// Reset back to the default render target
			device.SetRenderTarget(0, null);
			
			// The finished scene target is run through postprocessEffect onto the back buffer at
			// screenSize. base.Draw comes after it, so anything the base game's components draw
			// lands on the back buffer untouched by the post-process.
			render.ApplyPostprocess(batch, postprocessEffect, screenSize, device);
			base.Draw(gameTime);
        }

        public void CollectGarbage()
        {
        }


        /// <summary>
        /// Teardown must come before loading. The current map's object data is saved while map
        /// still points at it, then its content and hand-made NPC frame textures are released, and
        /// a fresh manager is created for the new map. Any exception anywhere in the sequence is
        /// swallowed and the game returns to the title screen.
        /// </summary>
        public void LoadMap(String map_name, Boolean has_monsters)
        {
			try
			{
				// Maps whose name starts with "EndlessAbyss" skip SaveObjectData, so their object
				// data is not written into container when the player leaves.
				if (!map.name.StartsWith("EndlessAbyss"))
				{
					map.SaveObjectData(this.deviceManager, ref container);
				}
				// Unload releases everything loaded through map_content, and Dispose leaves the
				// manager unusable. That is why a new one is created below before anything is
				// loaded.
				map_content.Unload();
				map_content.Dispose();

				// NPC frame textures were built with new Texture2D in LoadNpc, not loaded through
				// map_content, so Unload does not release them; they are disposed here one by one.
				foreach (Npc n in map.npcs)
				{
					foreach (KeyValuePair<String, Animation> kvp in n.animations)
					{
						foreach (Texture2D tex in kvp.Value.textures)
						{
							tex.Dispose();
						}
					}
				}

				map_content = new ContentManager(base.Content.ServiceProvider, "Content");

				// When loaded_game is true, the existing map object is kept instead of being built
				// from map_name, and LoadObjectData further down is skipped too. The flag is
				// cleared afterwards, so it affects only one call.
				if (this.loaded_game == false)
				{
					map = new Map(map_name, this.device);
				}

				map.contains_enemies = has_monsters;
				map.model = map_content.Load<Model>(map.model_path);
				// The model's Tag is cast with as, so a model without HeightMapInfo yields null;
				// the Set call then throws and lands in the catch below.
				map.height_info = map.model.Tag as HeightMapInfo;
				map.height_info.Set(Vector3.Zero);
				map.compass = map_content.Load<Texture2D>("Objects/Compass");

				// Structures are placed on the map here, before their models are loaded in the
				// later loop.
				foreach (Structure s in map.structures)
				{
					s.Set(this.map, s.pos);
				}

				map.sky = map_content.Load<Sky>(map.bkg_path);
				map.floor_tex = map_content.Load<Texture2D>(map.tex_path);
				// The floor model is handed to render together with the floor texture and
				// current_effect; the structure loop below does the same for each structure.
				render.ChangeEffectUsedByModel(map.model, map.floor_tex, this.current_effect);

				foreach (Structure s in map.structures)
				{
					s.model = map_content.Load<Model>(s.model_path);
					s.tex = map_content.Load<Texture2D>(s.tex_path);
					render.ChangeEffectUsedByModel(s.model, s.tex, this.current_effect);
				}

				// LoadNpc loads through map_content, so it must run after the new manager exists
				// and the new map is in place.
				LoadNpc();

				if (this.loaded_game == false)
				{
					map.LoadObjectData(deviceManager, ref container);
				}

				this.loaded_game = false;
				DisplayLoadScreen();
				// oldPosition is cleared after a successful load; the failure path sets it to
				// (160, 0, 64) instead.
				this.oldPosition = Vector3.Zero;
			}
			catch
			{
				//if the map can't be loaded, return the player to the title screen
				this.oldPosition = new Vector3(160, 0, 64);
				// On failure, the camera angle is zeroed and LoadContent runs again. The opening
				// music then restarts and the title menu opens on Main with its timer at 300.
				players[0].camera_angle = 0;

				LoadContent();
				sound.PlayMusic("Opening");
				this.current_state = GameState.Title;
				title.titlestate = Title.TitleState.Main;
				title.timer = 300;
			}
        }
        public void LoadBattle(Boolean non_escapable, String floortex, String sky)
        {
            battle = null;
              // Any previous battle is dropped and a new one is built with fixed window, menu and
              // cursor asset paths. Setting Battle makes the next Draw show it; enemy assets are
              // not loaded here.
              battle = new Battle(non_escapable, floortex, sky, "Windows/Mwin_Terminal", "Windows/Menu_Terminal", "Windows/Cursor_Overhead", device);
              current_state = GameState.Battle;
        }
		public void LoadBattle(int music, Boolean non_escapable, String floortex, String sky)
		{
			battle = null;
			// Same as the overload above, with music passed on to the Battle constructor.
			battle = new Battle(music, non_escapable, floortex, sky, "Windows/Mwin_Terminal", "Windows/Menu_Terminal", "Windows/Cursor_Overhead", device);
			current_state = GameState.Battle;
		}
        /// <summary>
        /// Only players whose model is still null are loaded, through Content, which LoadMap never
        /// unloads, so their assets outlive map changes. ContentManager returns its cached instance
        /// for a repeated asset name, so every player's battle_model is the same
        /// "Models/WideSprite" object.
        /// </summary>
        public void LoadPlayer()
        {
			int i;
            foreach (Player p in players)
            {
                if (p.model == null)
                {
                    p.model = Content.Load<Model>(p.model_path);
                    p.battle_model = Content.Load<Model>("Models/WideSprite");
                    p.sprite_sheet = Content.Load<Texture2D>(p.animation_path_walk);
					render.ChangeEffectUsedByModel(p.model, p.current_tex, this.player_effect);
					render.ChangeEffectUsedByModel(p.battle_model, p.current_tex, this.player_effect);
					
                    foreach (KeyValuePair<string, Animation> kvp in p.animations)
                    {
                        // The loop is inclusive, giving maxframes+1 frames laid side by side from
                        // start. Example: size 32x48, start (64,96) and maxframes 3 give sources
                        // at x 64, 96, 128, 160 and y 96, each 1536 colours. Unlike the other
                        // loaders, this one adds start.X.
                        for (i = 0; i <= kvp.Value.maxframes; i++)
                        {
                            // The buffer holds exactly one frame and is set back to null after the
                            // copy, so it serves as a per-frame scratch array.
                            kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
                            kvp.Value.source = new Rectangle((int)kvp.Value.start.X + i * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
                            // textures[i] below assumes the list was empty before this loop, so
                            // frame i is the i-th texture added.
                            kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
                            // XNA refuses to read or write a texture's data while it is set on the
                            // device, so sampler 0 is cleared before each copy.
                            device.Textures[0] = null;
                            p.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                            kvp.Value.textures[i].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
                            kvp.Value.sprite_data = null;
                        }
                    }
                }
            }

			// Status effects are set up once the party exists; LoadStatusEffects handles repeated
			// calls differently for players and enemies.
			LoadStatusEffects();
        }

        /// <summary>
        /// NPC assets go through map_content, so the next LoadMap releases them, and all NPCs share
        /// the cached "Models/SquareSprite" model. Frames are sliced as in LoadPlayer but always
        /// start at x = 0, ignoring start.X.
        /// </summary>
        public void LoadNpc()
        {
			int i;
            foreach (Npc n in map.npcs)
            {
                if (n.model == null)
                {
                    n.model = map_content.Load<Model>("Models/SquareSprite");
                    n.sprite_sheet = map_content.Load<Texture2D>(n.animation_path_walk);
                    render.ChangeEffectUsedByModel(n.model, n.current_tex, this.current_effect);

                    foreach (KeyValuePair<string, Animation> kvp in n.animations)
                    {
                        for (i = 0; i <= kvp.Value.maxframes; i++)
                        {
                            kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
                            kvp.Value.source = new Rectangle(i * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
                            kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
                            device.Textures[0] = null;
                            n.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                            kvp.Value.textures[i].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
                            kvp.Value.sprite_data = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enemy models and sprite sheets come from battle_content, while their skills use Content.
        /// Frame slicing matches LoadNpc, starting at x = 0.
        /// </summary>
        public void LoadEnemy()
        {
			int i, j;
            foreach (Enemy e in enemies)
            {
                if (e.model == null)
                {
                    e.model = battle_content.Load<Model>(e.model_path);
                    e.sprite_sheet = battle_content.Load<Texture2D>(e.animation_path_walk);
					render.ChangeEffectUsedByModel(e.model, e.current_tex, this.current_effect);

                    foreach (KeyValuePair<string, Animation> kvp in e.animations)
                    {
                        for (i = 0; i <= kvp.Value.maxframes; i++)
                        {
                            kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
                            kvp.Value.source = new Rectangle(i * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
                            kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
                            device.Textures[0] = null;
                            e.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                            kvp.Value.textures[i].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
                            kvp.Value.sprite_data = null;
                        }
                    }
                }

                // The empty catch means an exception in one skill stops the remaining skills of
                // that enemy only; the outer loop goes on to the next enemy.
                try
                {
                    foreach (EnemySkill s in e.skills)
                    {
                        if (s.model == null)
                        {
                            s.model = this.Content.Load<Model>(s.model_path);
                            s.sprite_sheet = this.Content.Load<Texture2D>(s.animation_handle);
							render.ChangeEffectUsedByModel(s.model, s.current_tex, this.current_effect);

                            foreach (KeyValuePair<string, Animation> kvp in s.animations)
                            {
                                for (j = 0; j <= kvp.Value.maxframes; j++)
                                {
                                    kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
                                    kvp.Value.source = new Rectangle(j * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
                                    kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
                                    device.Textures[0] = null;
                                    s.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                                    kvp.Value.textures[j].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
                                    kvp.Value.sprite_data = null;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

			// This is a second caller of LoadStatusEffects besides LoadPlayer, which matters for
			// its enemy branch.
			LoadStatusEffects();
        }

		/// <summary>
		/// Techs load through Content like the party, so they stay loaded across maps; frames are
		/// sliced as in LoadNpc, starting at x = 0.
		/// </summary>
		public void LoadTechs()
		{
			int i;
			foreach (Tech s in techs)
			{
				if (s.model == null)
				{
					s.model = this.Content.Load<Model>(s.model_path);
					s.sprite_sheet = this.Content.Load<Texture2D>(s.animation_handle);
					render.ChangeEffectUsedByModel(s.model, s.current_tex, this.current_effect);

					foreach (KeyValuePair<string, Animation> kvp in s.animations)
					{
						for (i = 0; i <= kvp.Value.maxframes; i++)
						{
							kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
							kvp.Value.source = new Rectangle(i * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
							kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
							device.Textures[0] = null;
							s.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
							kvp.Value.textures[i].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
							kvp.Value.sprite_data = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same loading and frame slicing as LoadTechs, applied to magicks.
		/// </summary>
		public void LoadMagicks()
		{
			int i;
			foreach (Magick s in magicks)
			{
				if (s.model == null)
				{
					s.model = this.Content.Load<Model>(s.model_path);
					s.sprite_sheet = this.Content.Load<Texture2D>(s.animation_handle);
					render.ChangeEffectUsedByModel(s.model, s.current_tex, this.current_effect);

					foreach (KeyValuePair<string, Animation> kvp in s.animations)
					{
						for (i = 0; i <= kvp.Value.maxframes; i++)
						{
							kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
							kvp.Value.source = new Rectangle(i * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
							kvp.Value.textures.Add(new Texture2D(device, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, 1, TextureUsage.None, SurfaceFormat.Color));
							device.Textures[0] = null;
							s.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
							kvp.Value.textures[i].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y), SetDataOptions.None);
							kvp.Value.sprite_data = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each player gets the same 23 named effects, but only when the list is empty, so later
		/// calls leave existing player statuses alone. Textures load only where still null, through
		/// Content.
		/// </summary>
		public void LoadStatusEffects()
		{
			foreach (Player p in players)
			{
				if (p.statuses.Count <= 0)
				{
					p.statuses.Add(new StatusEffect("Slow"));
					p.statuses.Add(new StatusEffect("Paralyze"));
					p.statuses.Add(new StatusEffect("Freeze"));
					p.statuses.Add(new StatusEffect("Shield"));
					p.statuses.Add(new StatusEffect("Veil"));
					p.statuses.Add(new StatusEffect("Power"));
					p.statuses.Add(new StatusEffect("Spark"));
					p.statuses.Add(new StatusEffect("Fast"));
					p.statuses.Add(new StatusEffect("Regen"));
					p.statuses.Add(new StatusEffect("ManaRegen"));
					p.statuses.Add(new StatusEffect("Shield2"));
					p.statuses.Add(new StatusEffect("Veil2"));
					p.statuses.Add(new StatusEffect("Power2"));
					p.statuses.Add(new StatusEffect("Spark2"));
					p.statuses.Add(new StatusEffect("Fast2"));
					p.statuses.Add(new StatusEffect("Regen2"));
					p.statuses.Add(new StatusEffect("ManaRegen2"));
					p.statuses.Add(new StatusEffect("Poison"));
					p.statuses.Add(new StatusEffect("Poison2"));
					p.statuses.Add(new StatusEffect("Drain"));
					p.statuses.Add(new StatusEffect("Drain2"));
					p.statuses.Add(new StatusEffect("Weaken"));
					p.statuses.Add(new StatusEffect("Weaken2"));
				}

				foreach (StatusEffect se in p.statuses)
				{
					if (se.animation_tex_walk == null)
					{
						se.animation_tex_walk = this.Content.Load<Texture2D>(se.animation_path_walk);
					}
				}
			}

			// Enemies have no emptiness check: every call appends another 23 entries to each
			// enemy. After LoadPlayer and LoadEnemy have both run over the same enemies, each one
			// holds 46. Every entry, old or new, then has its texture loaded again through
			// battle_content.
			foreach (Enemy e in enemies)
			{
				e.statuses.Add(new StatusEffect("Slow"));
				e.statuses.Add(new StatusEffect("Paralyze"));
				e.statuses.Add(new StatusEffect("Freeze"));
				e.statuses.Add(new StatusEffect("Shield"));
				e.statuses.Add(new StatusEffect("Veil"));
				e.statuses.Add(new StatusEffect("Power"));
				e.statuses.Add(new StatusEffect("Spark"));
				e.statuses.Add(new StatusEffect("Fast"));
				e.statuses.Add(new StatusEffect("Regen"));
				e.statuses.Add(new StatusEffect("ManaRegen"));
				e.statuses.Add(new StatusEffect("Shield2"));
				e.statuses.Add(new StatusEffect("Veil2"));
				e.statuses.Add(new StatusEffect("Power2"));
				e.statuses.Add(new StatusEffect("Spark2"));
				e.statuses.Add(new StatusEffect("Fast2"));
				e.statuses.Add(new StatusEffect("Regen2"));
				e.statuses.Add(new StatusEffect("ManaRegen2"));
				e.statuses.Add(new StatusEffect("Poison"));
				e.statuses.Add(new StatusEffect("Poison2"));
				e.statuses.Add(new StatusEffect("Drain"));
				e.statuses.Add(new StatusEffect("Drain2"));
				e.statuses.Add(new StatusEffect("Weaken"));
				e.statuses.Add(new StatusEffect("Weaken2"));

				foreach (StatusEffect se in e.statuses)
				{
					se.animation_tex_walk = this.battle_content.Load<Texture2D>(se.animation_path_walk);
				}
			}
		}
        #region mini game loading functions
        /// <summary>
        /// Each call builds a fresh minigame_content for the starship assets. Each object's model
        /// and texture must both be loaded before render receives them; the order of those two
        /// loads does not matter.
        /// </summary>
        public void LoadMiniGame()
        {
            minigame_content = new ContentManager(base.Content.ServiceProvider, "Content");

            // The current track's name is saved before PlayMusic switches to "Space Battle";
            // reading it afterwards would record the new track instead.
            miniGameStarShip.oldMusic = sound.bgm.Name;
            sound.PlayMusic("Space Battle");
            miniGameStarShip.menu_tex = minigame_content.Load<Texture2D>("Windows/Menu_Terminal");


            miniGameStarShip.bkg.tex = minigame_content.Load<Texture2D>(miniGameStarShip.bkg.texPath);

            miniGameStarShip.playerControls.playerShip.model = minigame_content.Load<Model>(miniGameStarShip.playerControls.playerShip.model_path);
            miniGameStarShip.playerControls.playerShip.tex = minigame_content.Load<Texture2D>(miniGameStarShip.playerControls.playerShip.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.playerControls.playerShip.model, miniGameStarShip.playerControls.playerShip.tex, this.current_effect);

            miniGameStarShip.playerControls.shipBullet.tex = minigame_content.Load<Texture2D>(miniGameStarShip.playerControls.shipBullet.tex_path);
            miniGameStarShip.playerControls.shipBullet.model = minigame_content.Load<Model>(miniGameStarShip.playerControls.shipBullet.model_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.playerControls.shipBullet.model, miniGameStarShip.playerControls.shipBullet.tex, this.current_effect);

            miniGameStarShip.enemyShip.model = minigame_content.Load<Model>(miniGameStarShip.enemyShip.model_path);
            miniGameStarShip.enemyShip.tex = minigame_content.Load<Texture2D>(miniGameStarShip.enemyShip.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.enemyShip.model, miniGameStarShip.enemyShip.tex, this.current_effect);

            miniGameStarShip.enemyBullet.model = minigame_content.Load<Model>(miniGameStarShip.enemyBullet.model_path);
            miniGameStarShip.enemyBullet.tex = minigame_content.Load<Texture2D>(miniGameStarShip.enemyBullet.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.enemyBullet.model, miniGameStarShip.enemyBullet.tex, this.current_effect);

            miniGameStarShip.enemyObstacle.model = minigame_content.Load<Model>(miniGameStarShip.enemyObstacle.model_path);
            miniGameStarShip.enemyObstacle.tex = minigame_content.Load<Texture2D>(miniGameStarShip.enemyObstacle.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.enemyObstacle.model, miniGameStarShip.enemyObstacle.tex, this.current_effect);

            miniGameStarShip.enemyBoss.model = minigame_content.Load<Model>(miniGameStarShip.enemyBoss.model_path);
            miniGameStarShip.enemyBoss.tex = minigame_content.Load<Texture2D>(miniGameStarShip.enemyBoss.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.enemyBoss.model, miniGameStarShip.enemyBoss.tex, this.current_effect);

            miniGameStarShip.powerup.model = minigame_content.Load<Model>(miniGameStarShip.powerup.model_path);
            miniGameStarShip.powerup.tex = minigame_content.Load<Texture2D>(miniGameStarShip.powerup.tex_path);
            render.ChangeEffectUsedByModel(miniGameStarShip.powerup.model, miniGameStarShip.powerup.tex, this.current_effect);
        }
        #endregion


        /// <summary>
        /// Spreads enemies along X from -150 across 290 units and players from -130 across 240, in
        /// equal steps by party_slot. Integer division truncates first: 3 enemies give 290/4 = 72,
        /// so slots 0..2 land at -78, -6 and 66; 3 players give 240/4 = 60, so -70, -10 and 50.
        /// Only X changes.
        /// </summary>
        public void SetBattle()
        {
            foreach (Enemy e in enemies)
            {
                e.pos.X = -150 + (290 / (enemies.Count + 1)) + (((290 / (enemies.Count + 1)) * e.party_slot));
            }
            foreach (Player p in players)
            {
                p.battle_pos.X = -130 + (240 / (players.Count + 1)) + (((240 / (players.Count + 1)) * p.party_slot));
            }
        }
    }
}
