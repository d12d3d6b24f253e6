/*
 * Sets up the game object and its startup state: the constructor creates the graphics and storage
 * device managers and separate content managers, Initialize fixes a 640x480 windowed back buffer,
 * and LoadContent builds everything that needs the device. LoadContent first rebuilds every shared
 * data list, then loads shaders, render targets, fonts and UI textures. It then puts starting
 * entries into the party, tech, magick and item lists before calling LoadPlayer, LoadTechs,
 * LoadMagicks, LoadItems and LoadScreens. Because base.Initialize is what triggers LoadContent,
 * the buffer size set in Initialize is already in force when the render targets copy it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using StarCross;

namespace TEA
{
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        #region Initiate
        //  Graphics
        public GraphicsDeviceManager graphics;
        public GraphicsDevice device;
        //ContentManagers
        public ContentManager map_content;
        public ContentManager battle_content;
        public ContentManager minigame_content;
        public ContentManager credit_content;
        public ContentManager world_content;
        
        public IServiceProvider service_provider;
        public VertexBuffer vbuffer;

        //storage lave
        public StorageDeviceManager deviceManager;
        public StorageContainer container;
        public PlayerIndex pIndex;
        

        SpriteBatch batch;
        Scene scene = new Scene("Start");
        Sound sound = new Sound();
        Battle battle = new Battle();
        Window window = new Window();
        Font font;
        public Render render = new Render();
        public GameState current_state;
        public CurrentGame currentGame;
        
        Map map;
        Shop shop;
        public Credits credits;
        Menu menu;
        Cursor cursor;
        Title title;

        public Camera camera = new Camera();
        public Effect current_effect;
        public Effect player_effect;
        public Effect postprocessEffect;
        public Transition transition;

        public MiniGameStarShip miniGameStarShip;

        public StarCross.WorldMap worldmap;
        public StarCross.Elevator elevator;

        public int fileSlot = 0;          

        //Lave stuffs

        
        int[] event_handle;
        public bool loaded_game = false;
        public bool screenReleased;
        public int screenTimer = 0;
        public bool firstMusic;
        public bool trialMode;

        //Generic list of handlers
        public List<Player> players = new List<Player>();
        public List<Player> players_holding = new List<Player>();
        public List<Item> items = new List<Item>();
        public List<Equip> equips = new List<Equip>();
        public List<Tech> techs = new List<Tech>();
        public List<Magick> magicks = new List<Magick>();
        public List<Enemy> enemies = new List<Enemy>();
        public List<EnemySkill> enemySkills = new List<EnemySkill>();
        public List<StatusEffect> statusEffects = new List<StatusEffect>();
        public List<Quest> quests = new List<Quest>();
        public List<Location> locations = new List<Location>();
        /// <summary>
        /// Four save slots, each null until something assigns it; LoadContent replaces this array
        /// with a new empty one.
        /// </summary>
        public SaveFile[] files = new SaveFile[4];
        public HeightMapInfo heightMapInfo;
        public List<LoadScreen> load_screens = new List<LoadScreen>();


        Item_Handler item_handler = new Item_Handler();
        Equipment_Handler equipment_handler = new Equipment_Handler();
        Map_Handler map_handler = new Map_Handler();
        Player_Handler player_handler = new Player_Handler();
        Tech_Handler tech_handler = new Tech_Handler();
        Magick_Handler magick_handler = new Magick_Handler();
        Sound_Handler sound_handler = new Sound_Handler();
        QuestHandler quest_handler = new QuestHandler();
        public LocationHandler location_handler = new LocationHandler();

        public int screenType = 1;              //used to collect information on the screen size.

        /// <summary>
        /// Same 640x480 size that Initialize requests for the back buffer.
        /// </summary>
        public Rectangle screenSize = new Rectangle(0, 0, 640, 480);

        public Vector3 oldPosition;   //to help with changing maps.
        #endregion Initiate

        #region Constructer

        public Main()
        {
           // A static field assigned from the instance constructor, so every Main instance shares
           // this value.
           storagePath = "StarCross";

            graphics = new GraphicsDeviceManager(this);
            deviceManager = new StorageDeviceManager();
            // Both events are handled the same way: the handler sets the response to Force instead
            // of leaving the default.
            deviceManager.DeviceDisconnected += DeviceDisconnected;
            deviceManager.DeviceSelectorCanceled += DeviceSelectorCanceled;
            screenSize = new Rectangle(0, 0, 640, 480);

            // These managers share the game's service provider but keep their own asset caches, so
            // assets loaded through them are tracked apart from Content.
            battle_content = new ContentManager(Content.ServiceProvider);
            battle_content.RootDirectory = "Content";

            service_provider = Content.ServiceProvider;
            map_content = new ContentManager(Content.ServiceProvider, "Content");

            
            Content.RootDirectory = "Content";
        }

        #endregion Constructor

        void DeviceDisconnected(object sender, StorageDeviceEventArgs e) { e.EventResponse = StorageDeviceSelectorEventResponse.Force; }
        void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e) { e.EventResponse = StorageDeviceSelectorEventResponse.Force; }
        public bool storageSelected = false;
        static public string storagePath;
        static public string[] filenames;


        #region Initialization
        protected override void Initialize()
        {
            // The device is read here rather than in the constructor because the manager creates
            // it before Initialize runs.
            device = graphics.GraphicsDevice;

            Window.Title = "Star Cross";
            graphics.PreferredBackBufferWidth = 640;
            graphics.PreferredBackBufferHeight = 480;
            graphics.IsFullScreen = false;

            // ApplyChanges makes the preferred size and windowed mode take effect now, before
            // LoadContent sizes its render targets from the back buffer.
            graphics.ApplyChanges();

            // In XNA, base.Initialize is what calls LoadContent, so anything set above is in place
            // before loading starts.
            base.Initialize();
        }
        #endregion Initialization

        #region Load Content
        protected override void LoadContent()
        {
            // Every list is created again here, so entries from the field initializers or an
            // earlier load are discarded and the seeding below starts from empty lists.
            players = new List<Player>();
            players_holding = new List<Player>();
            items = new List<Item>();
            equips = new List<Equip>();
            techs = new List<Tech>();
            magicks = new List<Magick>();
            enemies = new List<Enemy>();
            enemySkills = new List<EnemySkill>();
            statusEffects = new List<StatusEffect>();
            quests = new List<Quest>();
            locations = new List<Location>();
            files = new SaveFile[4];
            load_screens = new List<LoadScreen>();
            // 500 event slots, all zero until set.
            event_handle = new int[500];

            // The shop gets id 0 and its stock as item names.
            shop = new Shop(0, new string[] { "Herbal Leaf", "Ginseng Leaf", "Elixir", "Fire Cracker" });

            batch = new SpriteBatch(graphics.GraphicsDevice);

            // The audio engine is updated once before any other loading takes place.
            sound.audio_engine.Update();

            current_effect = Content.Load<Effect>("Effects/CartoonEffect");
            player_effect = Content.Load<Effect>("Effects/PlayerEffect");
            postprocessEffect = Content.Load<Effect>("Effects/PostprocessEffect");

            render.sketch_tex = Content.Load<Texture2D>("Effects/SketchTexture");

            // The render targets copy the back buffer's width, height, format and multisample
            // settings, which here means 640x480 as set in Initialize.
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;

            // The 1 is the mip level count, so each target has a single level.
            render.sceneRenderTarget = new RenderTarget2D(graphics.GraphicsDevice,
                                               pp.BackBufferWidth,
                                               pp.BackBufferHeight,
                                               1,
                                               pp.BackBufferFormat,
                                               pp.MultiSampleType,
                                               pp.MultiSampleQuality);

            render.normalDepthRenderTarget = new RenderTarget2D(
                                               graphics.GraphicsDevice,
                                               pp.BackBufferWidth,
                                               pp.BackBufferHeight,
                                               1,
                                               pp.BackBufferFormat,
                                               pp.MultiSampleType,
                                               pp.MultiSampleQuality);

            font = new Font(new Color(125, 125, 200));
            font.small = Content.Load<SpriteFont>("Fonts/arial_small");
            font.medium = Content.Load<SpriteFont>("Fonts/arial_medium");
            font.large = Content.Load<SpriteFont>("Fonts/arial_large");
            font.xLarge = Content.Load<SpriteFont>("Fonts/arial_xlarge");

            title = new Title();
            title.title_tex = Content.Load<Texture2D>("Windows/Title_StarCross");

            menu = new Menu("Windows/Menu_Terminal");
            menu.tex = Content.Load<Texture2D>(menu.tex_path);           
            // Adds 150 to whatever gold the Menu constructor set.
            menu.gold += 150;

            window.wide_tex = Content.Load<Texture2D>("Windows/Mwin_Terminal");
            window.face_tex = Content.Load<Texture2D>("Windows/faces");
            

            cursor = new Cursor("Windows/white_box");
            cursor.tex = Content.Load<Texture2D>(cursor.tex_path);
            

            // The new player is given the same list it is being added to.
            players.Add(new Player("Riel Gevant", device, players));
                                    
            // Runs after the first party member exists, so the player data it loads sees a party
            // of one.
            LoadPlayer();

            map = new Map("MountainForest_Start", device);
            // Index 0 is the player added just above; the vector passed is x 160, y 0, z 64.
            players[0].Set(new Vector3(160, 0, 64));
            

            // Slash and First Aid go in before LoadTechs runs, so the list already holds two
            // entries when it does.
            techs.Add(new Tech("Slash", device));
            techs.Add(new Tech("First Aid", device));
            LoadTechs();
            

            magicks.Add(new Magick("Fire Blast", device));
            LoadMagicks();
            

            // Each call passes an item name, a number and the shared item list: 3 for Herbal Leaf,
            // 2 for Ginseng Leaf and 4 for Elixir.
            item_handler.Add("Herbal Leaf", 3, items);
            item_handler.Add("Ginseng Leaf", 2, items);
            item_handler.Add("Elixir", 4, items);
            LoadItems();


            // Called last, after the fonts, textures, party, map and data lists above have all
            // been created.
            LoadScreens();
        }
        #endregion Load Content

        #region Unload Content
        protected override void UnloadContent()
        {
        }
        #endregion Unload Content
    }
}
