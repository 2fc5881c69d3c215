/*
 * Builds a developer console at run time and connects game debug actions to it. GetInstance lazily
 * creates one GameObject that carries this component. Once its result is subscribed, Init
 * instantiates the console prefab, keeps both objects across scene loads, registers every console
 * command and routes Unity log messages into the console. Each command handler receives the
 * command name, an argument count and the argument array, and reports back through
 * DevConsoleComponent. The two component properties cache the console components in fields, and
 * several handlers read the mobileDevConsole field directly, so they rely on a property having
 * been read first.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using GalriVo.DWU;
using GalriVo.DWU.UI;

namespace GalriVo.Utility {
    /// <summary>
    /// Singleton MonoBehaviour whose private handlers are invoked by the console once
    /// RegisterCommands has bound them.
    /// </summary>
    public class DevUtility : MonoBehaviour {
        /// <summary>
        /// Shared instance; null until the first GetInstance call.
        /// </summary>
        private static DevUtility instance = null;

        private DevUtility () {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static DevUtility GetInstance()
        {
            // The first call creates a GameObject named DevUtility and adds this component, and
            // later calls return that same component. Unity objects compare equal to null once
            // destroyed, so a destroyed instance is replaced on the next call. The object is not
            // kept across scene loads until Init runs.
            if ( instance == null )
            {
                GameObject go = new GameObject ("DevUtility");
                instance = go.AddComponent<DevUtility>();
            }
                
            return instance;
        }

        /// <summary>
        /// Root of the instantiated console prefab; null until Init's action has run, so before
        /// that both component properties return whatever their fields hold.
        /// </summary>
        private GameObject devConsoleObject;
        private MobileDevConsole mobileDevConsole;
        private DevConsole devConsole;

        /// <summary>
        /// Gets the MobileDevConsole component attached to the devConsoleObject 
        /// </summary>
        /// <value>The MobileDevConsole.</value>
        protected MobileDevConsole MobileDevConsoleComponent
        {
            // Looks the component up on devConsoleObject only while devConsole is still null. Once
            // DevConsoleComponent has cached a DevConsole, this returns the stored
            // mobileDevConsole field without a new lookup.
            get 
            {
                if ( devConsole == null && devConsoleObject != null )
                {
                    mobileDevConsole = devConsoleObject.GetComponent<MobileDevConsole>();
                }
                return mobileDevConsole;
            }
        }

        /// <summary>
        /// Gets the DevConsole component
        /// </summary>
        /// <value>The DevConsole.</value>
        protected DevConsole DevConsoleComponent
        {
            get
            {
                // Each read asks the mobile console for its DevConsole again and overwrites the
                // cache. When no mobile console is found, the last cached value is returned, which
                // is null before Init.
                if ( MobileDevConsoleComponent != null )
                {
                    devConsole = MobileDevConsoleComponent.GetDevConsole();
                }
                return devConsole;
            }
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public IObservable<Unit> Init() {
            // The body runs only when the returned observable is subscribed, and again on every
            // subscription; calling Init without subscribing creates nothing.
            return Observable.ReturnUnit().Do(_ => {
                // The path is resolved through Resources, so the prefab must sit under a Resources
                // folder; the clone is renamed DevConsole.
                devConsoleObject = Instantiate( (GameObject)Resources.Load("Prefabs/DevConsole/MobileDevConsole") );
                devConsoleObject.name = "DevConsole";
                // Keeps the console, and this object whose commands and log handler it uses, alive
                // across scene loads, such as the one start-pano-player triggers.
                GameObject.DontDestroyOnLoad(devConsoleObject);
                GameObject.DontDestroyOnLoad(gameObject);

                // Must come after the prefab is instantiated, because registration goes through
                // DevConsoleComponent, which stays null until devConsoleObject exists.
                RegisterCommands();
                // Attached last, so Unity messages reach the console only once it exists and its
                // commands are in place.
                Application.logMessageReceived += LogHandler;
            });
        }

        /// <summary>
        /// Registers the commands.
        /// </summary>
        private void RegisterCommands()
        {
            // Each call binds a command name typed in the console to one of the handlers below,
            // with a description string as the third argument.
            DevConsoleComponent.RegisterCommand( "clear", ClearLog, "Clear log window." );
            DevConsoleComponent.RegisterCommand( "clear-playpref-save", ClearPlayerPrefSave, "Clear the save game file store in local player preferences." );
            //$ play-so <pack> <scene-id>
            //$ Play a slide on scene sdx.
            DevConsoleComponent.RegisterCommand( "play-so", PlaySO, "Play Slide On Scene." );
            //$ start-pano-player
            //$ Start pano player
            DevConsoleComponent.RegisterCommand( "start-pano-player", StartPanopolyScene, "Start the Panoply player debugger." );
            DevConsoleComponent.RegisterCommand( "print_al", PrintAudioListeners, "Print audio listener information." );
            //$ restart
            //$ Restart the app
            DevConsoleComponent.RegisterCommand( "restart", RestartGame, "Restart the app."  );
            DevConsoleComponent.RegisterCommand( "stop-so", StopSO, "Stop Slide on scene." );
            DevConsoleComponent.RegisterCommand( "test-paymodal", TestPayModal, "Exit game and present pay modal for pack." );
            DevConsoleComponent.RegisterCommand( "test-sound", TestSound, "Test sound" );
            DevConsoleComponent.RegisterCommand( "test-resolve-cloud", TestResolveCloud, "Cloud save test." );
            DevConsoleComponent.RegisterCommand( "cloud-print", PrintCloudSaveData, "Print details about the cloud save data. Try 'cloud-print ?'" );
            DevConsoleComponent.RegisterCommand( "local-print", PrintLocalSaveData, "Print details about the local save data. Try 'local-print ?'" );
            DevConsoleComponent.RegisterCommand( "cloud-modify", ModifyCloudSaveData, "Modify cloud save game file.  Try 'cloud-modify ?'" );
            DevConsoleComponent.RegisterCommand( "local-modify", ModifyLocalSaveData, "Modify local save game file.  Try 'local-modify ?'" );
            DevConsoleComponent.RegisterCommand( "local-save", DoLocalSave, "Save game to local player prefs." );
            DevConsoleComponent.RegisterCommand( "toast", TestToast, "toast <message>" );
            DevConsoleComponent.RegisterCommand( "hide-debug", HideDebug, "hide-debug <t|true|1, f|false|0>" );
            DevConsoleComponent.RegisterCommand( "timescale", SetTimeScale, "timescale <float>" );
            DevConsoleComponent.RegisterCommand( "clear-cache", ClearCache, "clearcache" );
        }
        /// <summary>
        /// Logs the handler. This is a switchboard that sorts the incoming events from Unity by log type.
        /// </summary>
        /// <param name="logString">Log string.</param>
        /// <param name="stackTrace">Stack trace.</param>
        /// <param name="logType">Log type.</param>
        private void LogHandler(string logString, string stackTrace, LogType logType)
        {
            // Messages that arrive while no console component can be found are dropped without
            // output.
            if ( DevConsoleComponent != null )
            {            
                // Assert, Error and Exception share one branch: the message in red, then the stack
                // trace in blue when Unity supplied a non-empty one. Log is gray, Warning is
                // yellow, and any other LogType prints nothing.
                switch (logType)
                {
                    case LogType.Assert:
                    case LogType.Error:
                    case LogType.Exception:
                        DevConsoleComponent.Log("Unity", logString, Color.red, Color.red);
                        if (!string.IsNullOrEmpty(stackTrace))
                        {
                            DevConsoleComponent.Log("Unity", stackTrace, Color.blue, Color.blue);
                        }
                        break;

                    case LogType.Log:
                        {
                            DevConsoleComponent.Log("Unity", logString, Color.gray, Color.gray);
                            break;
                        }
                    case LogType.Warning:
                        DevConsoleComponent.Log("Unity", logString, Color.yellow, Color.yellow);
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the log.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void ClearLog(string cmd, int numargs, string[] args)
        {
            DevConsoleComponent.Clear();
        }
        /// <summary>
        /// Lists every AudioListener in the loaded scenes, which helps spot duplicate or disabled
        /// listeners.
        /// </summary>
        private void PrintAudioListeners(string cmd, int numargs, string[] args)
        {
            AudioListener[] ls = FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
            // The null test covers an as-cast that does not yield an AudioListener[] as well as
            // finding no listeners; both cases print 0.
            if ( ls == null || ls.Length == 0 ) {
                DevConsoleComponent.Log("0");
                return;
            }
            
            for ( int i = 0; i < ls.Length; i++ ) {
                // One line per listener, for example name:Main Camera, active:True.
                DevConsoleComponent.Log( string.Format("name:{0}, active:{1}", ls[i].gameObject.name, ls[i].isActiveAndEnabled.ToString()) );
            }
        }

        /// <summary>
        /// Tests opening the pay modal
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void TestPayModal(string cmd, int numargs, string[] args)
        {
            // Needs the pack name as the first argument; any further arguments are ignored.
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log( "Not enough arguments.  Usage:test-paymodal <pack name>" );
                DevConsoleComponent.Log( "(e.g. play-so dalek-invasion Free_s016" );
                return;
            }

            DevConsoleComponent.Log( "Should exit game and present paymodal:"+args[0] );
            // Subscribe with no callbacks only starts the returned exit sequence; its result is
            // not logged here.
            GemBoard.GetInstance().ExitToPayModal( args[0] )
                .Subscribe();
        }

        /// <summary>
        /// Plays a fabric event, used to test audio issues in-game or on build.
        /// 
        /// Command syntax: test-sound Master
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void TestSound(string cmd, int numargs, string[] args)
        {
            // Without an argument nothing is posted and nothing is logged; otherwise args[0] is
            // used as the Fabric event name, attached to the GemBoard instance's GameObject.
            if ( numargs >= 1 ) {
                Fabric.EventManager.Instance.PostEvent( args[0], GemBoard.GetInstance().gameObject );
            }
        }

        private void TestResolveCloud (string cmd, int numargs, string[] args)
        {
            // Passes two freshly created saves to the conflict resolver and writes the RandHash of
            // whichever one the callback receives to the Unity log, which LogHandler then echoes
            // into the console.
            Bootstrap.Instance.ResolveSaveConflict(SaveData.CreateNewSave(), SaveData.CreateNewSave(), (chosen) => {
                Debug.Log("Chosen save:"+chosen.RandHash);
            });
        }

        private void TestToast (string cmd, int numargs, string[] args)
        {
            // With no arguments the command's help is printed. Otherwise all arguments are joined
            // with single spaces, so toast hello world shows hello world.
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log( DevConsoleComponent.GetHelp(cmd) );
            }
            else
            {
                Bootstrap.Instance.ShowToast( string.Join(" ", args) );
            }
        }

        /// <summary>
        /// Restarts the game.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void RestartGame(string cmd, int numargs, string[] args)
        {
            Main.Restart();
        }

        /// <summary>
        /// Plays a slide on scene.
        /// 
        /// Command syntax: play-so <pack-name> <scene-name>
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void PlaySO( string cmd, int numargs, string[] args )
        {
            // The argument count is checked twice. A count of zero returns before any scene
            // lookup, while a count of one is rejected only after NVRunner and its component have
            // been found, so a missing runner is reported first.
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log( "Not enough arguments.  Usage:play-so <pack name> <scene name>" );
                DevConsoleComponent.Log( "(e.g. play-so dalek-invasion Free_s016" );
                return;
            }

            // GameObject.Find matches only active objects with exactly this name.
            GameObject go = GameObject.Find("NVRunner");
            if ( go == null ) {
                DevConsoleComponent.Log( "NVRunner GameObject was not found in scene.");
                return;
            }

            ValvaRel.NVRunner runner = go.GetComponent<ValvaRel.NVRunner>();
            if ( runner == null ) {
                DevConsoleComponent.Log( "NVRunner GameObject does not have NVRunner component.");
                return;				
            }

            if ( numargs < 2 ) {
                DevConsoleComponent.Log( "Not enough arguments.  Usage:play-so <pack name> <scene name>" );
                DevConsoleComponent.Log( "(e.g. play-so dalek-invasion Free_s016" );
                return;
            }

            // Reads the mobileDevConsole field directly; it is filled through
            // MobileDevConsoleComponent, which the DevConsoleComponent reads above pass through.
            mobileDevConsole.SetMinimized( true );
            // Pack and scene are joined into a resource path. For example, play-so packA s01 loads
            // Data/InGameSDE/conversations/packA/s01, and null is passed as the second argument.
            runner.LoadAndRun("Data/InGameSDE/conversations/"+args[0]+"/"+args[1], null);
            // Only the pack name is echoed, not the scene.
            DevConsoleComponent.Log( String.Format("name:{0}", args[0]) );
        }

        private void StopSO( string cmd, int numargs, string[] args )
        {
            // Uses the same NVRunner lookup and messages as PlaySO but takes no arguments; it
            // minimizes the console before stopping the running script.
            GameObject go = GameObject.Find("NVRunner");
            if ( go == null ) {
                DevConsoleComponent.Log( "NVRunner GameObject was not found in scene.");
                return;
            }

            ValvaRel.NVRunner runner = go.GetComponent<ValvaRel.NVRunner>();
            if ( runner == null ) {
                DevConsoleComponent.Log( "NVRunner GameObject does not have NVRunner component.");
                return;				
            }

            mobileDevConsole.SetMinimized( true );
            runner.StopScript();
        }

        /// <summary>
        /// Clears the player preferences save.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void ClearPlayerPrefSave(string cmd, int numargs, string[] args)
        {
            if ( PlayerPrefs.HasKey("savegame") ) {   // Check if the PlayerPrefs contains savegame
                PlayerPrefs.DeleteKey("savegame");    // Delete the key savegame if it exists
                DevConsoleComponent.Log( string.Format("'{0}' key deleted.", "savegame") );
            }
            else {
                DevConsoleComponent.Log( string.Format("'{0}' key not found.", "savegame") );
            }
        }

        private void ModifyCloudSaveData(string cmd, int numargs, string[] args)
        {
            // Only the hash subcommand is handled. It loads the cloud save asynchronously, gives
            // it a new RandHash and writes it back over the cloud copy; any other word prints the
            // valid list.
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            switch ( args[0] )
            {
                case "hash":
                    // Logged at once, while the result arrives later from the load callback, so
                    // other console lines may appear in between.
                    DevConsoleComponent.Log("executing...");
                    SaveManager.LoadCloudSaveData( (sd) => {
                        if ( sd == null ) {
                            DevConsoleComponent.Log("could not modify hash -- save data is null");
                        }
                        else {
                            sd.NewHash();
                            DevConsoleComponent.Log( string.Format("new hash:{0}", sd.RandHash) );
                            SaveManager.OverwriteCloudSave(sd);
                        }
                    });
                    break;
                default:
                    DevConsoleComponent.Log("valid commands: hash");
                    break;
            }
        }

        private void ModifyLocalSaveData(string cmd, int numargs, string[] args)
        {
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            // Echoes the command, the count and the comma-joined arguments before dispatching, for
            // example args:[progress,delete,level1].
            DevConsoleComponent.Log(String.Format("cmd:{0}, numargs:{1}, args:[{2}]", cmd, numargs, String.Join(",", args)));
            switch ( args[0] )
            {
                case "hash":
                    // The hash branch changes only the in-memory ActiveSave; writing it to player
                    // prefs is left to local-save.
                    if ( Main.ActiveSave == null ) {
                        DevConsoleComponent.Log("active save is null");
                        return;
                    }
                    Main.ActiveSave.NewHash();
                    DevConsoleComponent.Log( string.Format("{0}", Main.ActiveSave.RandHash) );
                break;

                case "progress":
                    // Deeper subcommands are checked with args.Length rather than numargs:
                    // progress needs args[1], and delete needs args[2] as the key, as in
                    // local-modify progress delete level1.
                    if ( args.Length < 2 ) {
                        DevConsoleComponent.Log("usage: [delete]");
                        return;
                    }
                    if ( Main.ActiveSave == null ) {
                        DevConsoleComponent.Log("active save is null");
                        return;
                    }
                    switch ( args[1] )
                    {
                        case "delete":
                            if ( args.Length < 3 ) {
                                DevConsoleComponent.Log("usage: delete progress [key]");
                                return;
                            }
                            if ( !Main.ActiveSave.progress.ContainsKey(args[2]) ) {
                                DevConsoleComponent.Log("key not found");
                                return;
                            }
                            // Logs what Remove returns; the key was confirmed present just above.
                            DevConsoleComponent.Log( Main.ActiveSave.progress.Remove(args[2]).ToString() );
                            break;

                        default:
                            DevConsoleComponent.Log("unknown command:"+args[1]);
                        break;
                    }

                break;

                default:
                    DevConsoleComponent.Log("valid commands: hash,progress");
                break;
            }
        }

        private void PrintCloudSaveData(string cmd, int numargs, string[] args)
        {
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            // Each cloud branch logs executing... first and prints its answer later from a
            // callback. exists needs a file name in args[1] and prefixes errors with Error:, while
            // status logs the error string as it is.
            switch ( args[0] )
            {
                case "hash":
                DevConsoleComponent.Log("executing...");
                    SaveManager.LoadCloudSaveData( (sd) => {
                        DevConsoleComponent.Log( sd == null ? "save data null" : sd.RandHash );
                    });
                break;

                case "exists":
                    if ( args.Length < 2 ) {
                        DevConsoleComponent.Log( "Usage: 'cloud-print exists <filename>'" );
                        return;
                    }
                DevConsoleComponent.Log("executing...");
                    CloudManager.GetInstance().FileExists(args[1], 
                        (exists) => {
                            DevConsoleComponent.Log(exists.ToString());
                        }, 
                        (error) => {
                            DevConsoleComponent.Log("Error:"+error);
                        }
                    );
                break;

                case "status":
                DevConsoleComponent.Log("executing...");
                    CloudManager.GetInstance().IsCloudEnabled( (enabled) => {
                        DevConsoleComponent.Log( enabled.ToString() );
                    }, (error) => {
                        DevConsoleComponent.Log( error );
                    });
                break;

                default:
                    DevConsoleComponent.Log("valid commands: exists <filename>, hash, list, status");
                break;
            }
        }

        private void PrintLocalSaveData(string cmd, int numargs, string[] args)
        {
            if ( numargs <= 0 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            switch ( args[0] )
            {
                // Both branches read only the in-memory ActiveSave, not the stored copy.
                case "hash":
                    if ( Main.ActiveSave == null ) {
                        DevConsoleComponent.Log("active save is null");
                        return;
                    }
                    DevConsoleComponent.Log( string.Format("{0}", Main.ActiveSave.RandHash) );
                break;

                case "progress":
                    if ( Main.ActiveSave == null ) {
                        DevConsoleComponent.Log("active save is null");
                        return;
                    }
                    // Prints the progress keys in brackets, for example [a,b]; an empty progress
                    // prints [].
                    DevConsoleComponent.Log( string.Format("[{0}]", String.Join(",", Main.ActiveSave.progress.Keys.ToArray())) );
                break;

                default:
                    DevConsoleComponent.Log("valid commands: hash progress");
                break;
            }
        }

        private void DoLocalSave(string cmd, int numargs, string[] args)
        {
            // Writes the in-memory ActiveSave to player prefs. ok is logged only when the save
            // sequence completes, so a sequence that ends in error prints nothing here.
            if ( Main.ActiveSave == null ) {
                DevConsoleComponent.Log("active save is null");
                return;
            }
            SaveManager.SaveToPlayerPrefs(Main.ActiveSave)
                .DoOnCompleted(() => {
                    DevConsoleComponent.Log("ok");
                }).Subscribe();
        }

        /// <summary>
        /// Hides the debug menus.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void HideDebug(string cmd, int numargs, string[] args)
        {
            if ( numargs < 1 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            // setActive becomes the state of the title dev menus. true, t or 1 hides the console,
            // makes the mobile console invisible and deactivates the menus. false, f or 0 only
            // reactivates the menus and leaves the console as it is. Any other word prints help,
            // calls MakeInvisible(false) and returns before the menus are touched.
            bool setActive = false;
            // Lower-casing first means TRUE or F match as well.
            switch ( args[0].ToLower() ) {
                case "t":
                case "true":
                case "1":
                    DevConsoleComponent.SetVisible(false);
                    MobileDevConsoleComponent.MakeInvisible(true);
                    setActive = false;
                break;
                case "f":
                case "false":
                case "0":
                    setActive = true;
                break;
                default:
                    DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                    MobileDevConsoleComponent.MakeInvisible(false);
                    return;
            }
            // hide the title screen dev menu options when changing debug menu state
            string[] titlePaths = new string[] {
                "UI/DevGameplayMenu"
            };
            // Each path is resolved through ObjectUtils, and a path with no object is skipped.
            for ( int i = 0; i < titlePaths.Length; i++ ) {
                GameObject titleMenu = ObjectUtils.FindGameObjectAtPath(titlePaths[i]);
                if ( titleMenu != null ) {
                    titleMenu.SetActive(setActive);
                }
            }
        }

        /// <summary>
        /// Starts the panopoly scene.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void StartPanopolyScene(string cmd, int numargs, string[] args)
        {
            // LoadSceneMode.Single replaces every loaded scene with SeedPanoPlayer, so only
            // objects marked DontDestroyOnLoad remain.
            SceneManager.LoadScene( "SeedPanoPlayer", LoadSceneMode.Single );
        }

        /// <summary>
        /// Sets the time scale.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void SetTimeScale(string cmd, int numargs, string[] args)
        {
            if ( numargs < 1 ) {
                DevConsoleComponent.Log(DevConsoleComponent.GetHelp(cmd));
                return;
            }
            // The initial 1 is overwritten by TryParse whatever it returns. On failure
            // Time.timeScale is left unchanged; timescale 0.5 halves game speed, and timescale 0
            // stops time-scaled updates.
            float timeScale = 1;
            if ( float.TryParse( args[0], out timeScale ) ) {
                Time.timeScale = timeScale;
                DevConsoleComponent.Log( string.Format("timescale {0}", timeScale ) );
            }
            else {
                DevConsoleComponent.Log( string.Format("could not parse timescale:{0}", args[0] ) );
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        /// <param name="numargs">Numargs.</param>
        /// <param name="args">Arguments.</param>
        private void ClearCache(string cmd, int numargs, string[] args)
        {
          // Clears Unity's asset bundle cache; done is logged whatever CleanCache returns.
          Caching.CleanCache();
          DevConsoleComponent.Log("done");
        }
		    
    }
}
