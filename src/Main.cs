/*
 * Sets up the top-level object of an XNA-style game. The constructor creates the graphics manager
 * and registers a bloom component. Initialize then fixes an 800x600 back buffer, derives the
 * aspect ratio, and creates several content managers and two render targets. Initialize ends with
 * base.Initialize, which initializes components and runs LoadContent. LoadContent builds the
 * shared game data lists, fonts, cursor, menu, controller button textures, loading screens and a
 * mini-game ship. The fields hold state shared across the partial class, such as the party, items,
 * quests and the current and previous state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using TEA;
using StarCross;
using AdventureRpg;

namespace StarCrossII {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Main : Microsoft.Xna.Framework.Game {
        //Game variables
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Stays null until LoadContent creates it against the graphics device.
        /// </summary>
        SpriteBatch batch;
        Video video;
        VideoPlayer vPlayer;
        //Classes
        ArcLancer.Camera camera = new ArcLancer.Camera();
        /// <summary>
        /// Built in LoadContent with a pale blue colour and four sprite font sizes loaded from the
        /// Fonts folder.
        /// </summary>
        SpaceAdventure.Font font;
        Title title = new TEA.Title();
        Map map;
        Cursor cursor;
        Scene scene = new Scene();
        Menu menu;
        Battle battle;
        Transition transition;
        Transition afterTransition;
        Window window = new Window();
        Sound sound = new Sound();
        Credits credits;
        Choice choice = new Choice();
        Shop shop;
        StarCross.WorldMap worldmap;
        Controller controller;
        Intelligence.StoryBoard storyBoard;
        LoadingScreen loadingScreen;
        SpaceAdventure.SpaceShip miniGameSpaceShip;

        public string oldMiniGameMusic;
        public SpaceAdventure.System miniGameSystem;

        /// <summary>
        /// Created in LoadContent, where one Player is added before LoadPlayers runs. That Player's
        /// constructor receives this same list.
        /// </summary>
        public List<Player> players;
        public List<Player> players_holding;
        public List<Tech> techs;
        public List<Magick> magicks;
        public List<Equip> equips;
        public List<TEA.Item> items;
        public List<Quest> quests;
        public List<Location> locations;
        public List<Enemy> enemies;
        public List<StatusEffect> statusEffects;
        public List<Achievement> achievements;
        public LoadingScreenHandler loadingScreenHandler;

        public StarCross.StorageDeviceManager deviceManager;
        /// <summary>
        /// Five save slots; each entry is null when the array is created.
        /// </summary>
        public StarCross.SaveFile[] files = new StarCross.SaveFile[5];
        public StorageContainer container;

        /// <summary>
        /// These handlers are created by field initializers, which run before the constructor body,
        /// so they exist before Initialize or LoadContent.
        /// </summary>
        public Tech_Handler tech_handler = new Tech_Handler();
        public Magick_Handler magick_handler = new Magick_Handler();
        public Sound_Handler sound_handler = new Sound_Handler();
        public Item_Handler item_handler = new Item_Handler();
        public Map_Handler map_handler = new Map_Handler();
        public Equipment_Handler equip_handler = new Equipment_Handler();
        public Player_Handler player_handler = new Player_Handler();
        public QuestHandler quest_handler = new QuestHandler();
        public LocationHandler location_handler = new LocationHandler();
        public AchievementHandler achievementHandler = new AchievementHandler();
        public IconHandler iconHandler = new IconHandler();

        /// <summary>
        /// These managers share the service provider and root directory of Content. Each group of
        /// assets can therefore be released through its own manager's Unload without dropping what
        /// was loaded through the others.
        /// </summary>
        ContentManager map_content, player_content, battle_content, missionContent, world_content, videoContent, battleMap_content, transitionContent;
        /// <summary>
        /// Paired state values: the current one and the one held before it.
        /// </summary>
        public CurrentState currentState, oldState;

        public bool movieStopped = false;
        public bool loaded_game = false;
        public bool trialMode = false;
        /// <summary>
        /// Allocated in LoadContent as 500 integers, all zero at start.
        /// </summary>
        public int[] event_handle;
        /// <summary>
        /// Static, so the rectangles are shared without a Main instance. Both are set to 800x600 in
        /// Initialize.
        /// </summary>
        public static Rectangle screenSize, preScreenSize;
        /// <summary>
        /// Both targets are 800x600 with a 24-bit depth and 8-bit stencil buffer and are created in
        /// Initialize once the device exists.
        /// </summary>
        public RenderTarget2D target, scale;
        Vector3 oldPosition;
        PlayerIndex pIndex;
        public float renderScale = 0.75f;
        BloomPostprocess.BloomComponent bloom;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        int bloomSettingsIndex = 0;
        public static string storagePath;

        /// <summary>
        /// Static value set in Initialize from the viewport; at 800x600 it is 800/600, about 1.333.
        /// </summary>
        public static float aspect_ratio;
        public string mapName;
        public bool hasMonsters;

        public bool battleEscape = false;
        public bool battleFatal = false;

        /// <summary>
        /// Both counters start at 0.
        /// </summary>
        public int percentLoaded = 0;
        public int percentComplete = 0;

        public Main() {
            // The manager must be created in the constructor so the framework can build the
            // graphics device before Initialize runs.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            screenSize = new Rectangle(0, 0, 800, 600);

            // Adding the component to Components lets the game initialize, update and draw it;
            // base.Initialize in Initialize handles its initialization.
            bloom = new BloomPostprocess.BloomComponent(this);
            Components.Add(bloom);
        }
        /// <summary>
        /// Sets the response to Force, the same answer DeviceSelectorCanceled gives, so both
        /// storage events are handled the same way.
        /// </summary>
        private void DeviceDisconnected(object sender, StarCross.StorageDeviceEventArgs e) {
            // As a temporary measure, just treat this like the user has 
            // addressed the situation that we sent back to this callback method.
            e.EventResponse = StarCross.StorageDeviceSelectorEventResponse.Force;
        }
        private void DeviceSelectorCanceled(object sender, StarCross.StorageDeviceEventArgs e) {
            // User canceled the device selector, so treat this like it never happened.
            // If appropriate for your game, you may also return to the title menu here.

            e.EventResponse = StarCross.StorageDeviceSelectorEventResponse.Force;
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            this.Window.Title = "Celestial End";
            // The preferred sizes only take effect once ApplyChanges is called just below.
            graphics.PreferredBackBufferHeight = 600;
            graphics.PreferredBackBufferWidth = 800;
            graphics.ApplyChanges();

            // The viewport is read after ApplyChanges so it reflects 800x600. The float cast
            // prevents integer division, which would turn 800/600 into 1.
            Viewport viewport = GraphicsDevice.Viewport;
            aspect_ratio = (float)viewport.Width / viewport.Height;

            map_content = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            player_content = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            battle_content = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            missionContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            world_content = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            battleMap_content = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            transitionContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

            // Uses the literal folder name, which matches the root directory set in the
            // constructor.
            videoContent = new ContentManager(Content.ServiceProvider, "Content");

            // Static, so it can be read without a Main instance.
            storagePath = "StarCrossII";

            screenSize = new Rectangle(0, 0, 800, 600);
            preScreenSize = new Rectangle(0, 0, 800, 600);
            
            // Render targets need a live GraphicsDevice, which is why they are created here and
            // not in the constructor.
            target = new RenderTarget2D(GraphicsDevice, 800, 600, false,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8);
            scale = new RenderTarget2D(GraphicsDevice, 800, 600, false,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8);

            // Runs component initialization and then LoadContent, so everything above must already
            // be set up before this call.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            batch = new SpriteBatch(this.GraphicsDevice);

            // Event values are plain integers in a fixed array of 500.
            event_handle = new int[500];

            players = new List<Player>();
            // The new Player is given the list it is being added to, so it holds the same
            // reference as players.
            players.Add(new Player("Royce Kiegan", players));
            players_holding = new List<Player>();
            techs = new List<Tech>();
            magicks = new List<Magick>();
            equips = new List<Equip>();
            items = new List<TEA.Item>();
            quests = new List<Quest>();
            locations = new List<Location>();
            enemies = new List<Enemy>();
            statusEffects = new List<StatusEffect>();
            achievements = new List<Achievement>();

            //Load achievements
            LoadAchievements();

            // Two locations are added by name before the player, item and tech loaders run.
            locations.Add(new Location("Century Station"));
            locations.Add(new Location("Aracas-IV"));

            LoadPlayers();
            LoadItems();
            // One Tech built with the graphics device is placed in techs before LoadTechs runs.
            techs.Add(new Tech("Rising Blade", this.GraphicsDevice));
            LoadTechs();

            // The colour is (200, 200, 255), a light blue tint.
            font = new SpaceAdventure.Font(new Color(200, 200, 255));
            font.small = Content.Load<SpriteFont>("Fonts/small");
            font.medium = Content.Load<SpriteFont>("Fonts/medium");
            font.large = Content.Load<SpriteFont>("Fonts/large");
            font.xLarge = Content.Load<SpriteFont>("Fonts/xLarge");

            // All three images use the same name. Each path is the cursor folder plus the stored
            // name, for example "System/Cursors/Arrow".
            cursor = new Cursor("Arrow", "Arrow", "Arrow");
            cursor.tex = Content.Load<Texture2D>("System/Cursors/" + cursor.tex_path);
            cursor.bar = Content.Load<Texture2D>("System/Cursors/" + cursor.barPath);
            cursor.crosshair = Content.Load<Texture2D>("System/Cursors/" + cursor.crosshairPath);

            // The map starts empty here; map content has its own manager created in Initialize.
            map = new Map();
            menu = new Menu("Menu");
            menu.tex = Content.Load<Texture2D>("System/Screens/" + menu.tex_path);
            // The menu begins with 500 gold.
            menu.gold = 500;
            // The message window texture is loaded before LoadFaces runs.
            window.wide_tex = Content.Load<Texture2D>("System/Screens/MessageWindow");
            LoadFaces();

            title.title_tex = Content.Load<Texture2D>("System/Screens/Title");

            // Each key is a button name, paired with the texture of the same name under
            // System/Buttons.
            controller = new Controller();
            controller.buttons.Add("A", Content.Load<Texture2D>("System/Buttons/A"));
            controller.buttons.Add("B", Content.Load<Texture2D>("System/Buttons/B"));
            controller.buttons.Add("X", Content.Load<Texture2D>("System/Buttons/X"));
            controller.buttons.Add("Y", Content.Load<Texture2D>("System/Buttons/Y"));
            controller.buttons.Add("Start", Content.Load<Texture2D>("System/Buttons/Start"));
            controller.buttons.Add("Back", Content.Load<Texture2D>("System/Buttons/Back"));
            controller.buttons.Add("LeftShoulder", Content.Load<Texture2D>("System/Buttons/LeftShoulder"));
            controller.buttons.Add("RightShoulder", Content.Load<Texture2D>("System/Buttons/RightShoulder"));
            controller.buttons.Add("LeftTrigger", Content.Load<Texture2D>("System/Buttons/LeftTrigger"));
            controller.buttons.Add("RightTrigger", Content.Load<Texture2D>("System/Buttons/RightTrigger"));
            controller.buttons.Add("LeftThumbstick", Content.Load<Texture2D>("System/Buttons/LeftThumbstick"));
            controller.buttons.Add("RightThumbstick", Content.Load<Texture2D>("System/Buttons/RightThumbstick"));
            controller.buttons.Add("DPad", Content.Load<Texture2D>("System/Buttons/DPad"));

            loadingScreenHandler = new LoadingScreenHandler();
            // Each screen supplied by the handler gets its texture from System/LoadingScreens plus
            // its own texPath. An empty screens collection simply loads nothing.
            foreach(LoadingScreen screen in loadingScreenHandler.screens) {
                screen.tex = Content.Load<Texture2D>("System/LoadingScreens/" + screen.texPath);
            }

            // The ship is constructed with Content and then goes through Initialize and
            // LoadContent in that order.
            miniGameSpaceShip = new SpaceAdventure.SpaceShip(Content);
            miniGameSpaceShip.Initialize();
            miniGameSpaceShip.LoadContent(Content);

            miniGameSystem = new SpaceAdventure.System();
            // The ship and the public miniGameSystem field refer to the same System object, so
            // changes made through either are seen by both.
            miniGameSpaceShip.system = miniGameSystem;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }
    }
}
