/*
 * Loads a map layout from Data/Maps/<name>.tea, draws it each frame, and saves or restores the
 * story state of its objects. The constructor reads a fixed header, then a stream of Structure and
 * Npc records, building the two object lists in file order. Draw renders the sky, then the floor
 * model, then each structure and NPC from the player's camera. SaveObjectData and LoadObjectData
 * write and read hidden flags and event groups by position in those lists. Loading therefore only
 * lines up when the lists were built from the same map file as at save time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Globalization;

namespace TEA
{
    public class Map
    {
        #region Variables

        public string name;

        // Draw
        public bool contains_enemies;
        /// <summary>
        /// Draw needs floor_tex, sky and model set; the constructor only stores their paths.
        /// </summary>
        public Texture2D floor_tex, background_tex;
        public Sky sky;
        public Texture2D compass;
        public Model model;
        public string tex_path, bkg_path, model_path; // Paths for content management system
        /// <summary>
        /// size is read as three integers and pos and rot as floats; Draw moves the floor model by
        /// pos.
        /// </summary>
        public Vector3 pos, rot, size; // Floor related
        public bool has_effect; // Apply a cartoon effect or not

        // Custom content structures
        public Effect cartoon_effect;
        public HeightMapInfo height_info;
        public float terrainBumpiness;
        public List<Structure> structures = new List<Structure>();
        public List<Npc> npcs = new List<Npc>();
        public float aspect_ratio;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Header layout, one value per line: three size integers, model path, background path,
        /// texture path, three position floats, then three rotation floats. Numbers are parsed with
        /// the invariant culture, so decimals must use a dot.
        /// </summary>
        public Map(string map_name, GraphicsDevice device)
        {
            terrainBumpiness = 0;
            // Projection aspect shared by the sky and floor in Draw.
            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;

            // Define map name
            this.name = map_name;

            // Read map information
            StreamReader mapReader = File.OpenText("Data/Maps/" + map_name + ".tea");

            // Get size
            this.size = new Vector3(int.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture));

            // Load map data
            this.model_path = mapReader.ReadLine();
            this.bkg_path = mapReader.ReadLine();
            this.tex_path = mapReader.ReadLine();
            this.pos = new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture));
            this.rot = new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture));

            // Load structures and NPC's
            string line;
            // Lines other than Structure or Npc are read and dropped, so blank lines between
            // records are allowed. A record cut short makes ReadLine return null and float.Parse
            // throw.
            while (!mapReader.EndOfStream)
            {
                line = mapReader.ReadLine();
                if (line == "Structure")
                {
                    // A Structure record is two text lines followed by nine floats forming three
                    // vectors. C# evaluates arguments left to right, so the nested ReadLine calls
                    // consume lines in file order.
                    structures.Add(new Structure(mapReader.ReadLine(), mapReader.ReadLine(), device, new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture)), new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture)), new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture))));
                }
                if (line == "Npc")
                {
                    // An Npc record is one text line followed by six floats forming two vectors.
                    npcs.Add(new Npc(mapReader.ReadLine(), device, new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture)), new Vector3(float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture), float.Parse(mapReader.ReadLine(), CultureInfo.InvariantCulture))));
                }
            }

            // Close map reader
            mapReader.Close();
        }
        public Map()
        {
        }
        ~Map()
        {
        }

        #endregion

        #region Functions

        /// <summary>
        /// Waits on the storage device selector, since EndShowStorageDeviceSelector blocks until
        /// the user chooses. It then writes two files under the container's Data/SavedGames/MapData
        /// folder: &lt;name&gt;.tea with two lines per NPC and &lt;name&gt;_S.tea with one line per
        /// structure. A map with two NPCs and one structure writes four lines and one line
        /// respectively. The opened container is handed back through the ref parameter.
        /// </summary>
        public void SaveObjectData(StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (container = device.OpenContainer(Main.storagePath))
            {
                string savePath = System.IO.Path.Combine(container.Path, "Data/SavedGames/MapData/");
                // CreateDirectory does nothing when the folder already exists, so repeated saves
                // reuse it.
                System.IO.Directory.CreateDirectory(savePath);

                StreamWriter writer = new StreamWriter(savePath + name + ".tea");

                // Save NPC's
                foreach (Npc npc in npcs)
                {
                    // Related to story progress
                    writer.WriteLine(npc.is_hidden);
                    // bool values are written as True or False, the form Boolean.Parse reads back
                    // in LoadObjectData.
                    writer.WriteLine(npc.event_group);
                }

                // Close npc stream writer
                writer.Close();

                // Re-open for structures
                writer = new StreamWriter(savePath + name + "_S.tea");

                // Save structures
                foreach (Structure structure in structures)
                {
                    // Related to story progress
                    writer.WriteLine(structure.isHidden);
                }

                writer.Close();
                container.Dispose();
            }
        }
        /// <summary>
        /// Restores state in the order it was saved. If the NPC file is missing, nothing changes.
        /// The structure file is opened only after that check passes, so it is expected to exist
        /// whenever the NPC file does. When a file holds fewer records than the list, the remaining
        /// objects keep their current values.
        /// </summary>
        public void LoadObjectData(StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (container = device.OpenContainer(Main.storagePath))
            {
                string savePath = System.IO.Path.Combine(container.Path, "Data/SavedGames/MapData/");
                System.IO.Directory.CreateDirectory(savePath);

                // Check to make sure save for this map exists
                if (File.Exists(savePath + name + ".tea"))
                {
                    StreamReader reader = new StreamReader(savePath + name + ".tea");

                    // Load NPC's
                    foreach (Npc npc in npcs)
                    {
                        // Related to story progress
                        if (!reader.EndOfStream)
                        {
                            // Both lines of an NPC record are read together; a file ending right
                            // after is_hidden makes the second ReadLine return null and int.Parse
                            // throw.
                            npc.is_hidden = Boolean.Parse(reader.ReadLine());
                            npc.event_group = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        }
                    }

                    // Close npc reader
                    reader.Close();

                    // Re-open for structures
                    reader = new StreamReader(savePath + name + "_S.tea");

                    // Load structures
                    foreach (Structure structure in structures)
                    {
                        // Related to story progress
                        if (!reader.EndOfStream)
                        {
                            structure.isHidden = Boolean.Parse(reader.ReadLine());
                        }
                    }

                    reader.Close();
                }
                container.Dispose();
            }
        }
        public void Update(GameTime gametime)
        {

        }
        /// <summary>
        /// The sky and floor share one view matrix, from the player's camera toward the player
        /// position, and the same projection. Structures and NPCs are drawn after the floor, each
        /// with the "Toon" argument.
        /// </summary>
        public void Draw(GraphicsDeviceManager graphics, GraphicsDevice device, Player player) // Draw the map 3D and 2D
        {
            // Sky (Parallax background)
            sky.Draw(Matrix.CreateLookAt(player.camera_pos, player.pos, Vector3.Up), Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1, 2000));

            // Draw the model, a model can have multiple meshes, so loop
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                // This is where the mesh orientation is set
                foreach (Effect effect in mesh.Effects)
                {
                    if (!has_effect)
                    {
                        has_effect = true;
                    }

                    // Each floor mesh is placed by its bone transform and translated by pos, and
                    // floor_tex is bound to every mesh.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(pos));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(player.camera_pos, player.pos, Vector3.Up));
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1, 2000));
                    effect.Parameters["Texture"].SetValue(floor_tex);
                }
                // Draw the mesh, will use the effects set above.
                mesh.Draw();
            }

            // Structures
            foreach (Structure structure in structures)
            {
                structure.Draw(graphics, device, player, "Toon"); // This is where the structure methods are called
            }

            // NPC's
            foreach(Npc npc in npcs)
            {
                npc.Draw(graphics, player, "Toon");
            }
        }
        /// <summary>
        /// Empties both object lists and drops the model reference; textures, sky and effect are
        /// left as they are.
        /// </summary>
        public void Unload()
        {
            npcs.Clear();
            structures.Clear();
            model = null;
        }
        #endregion
    }
}
