/*
 * Saves a SaveData locally and, where the platform has one, to a cloud store, as a Base64 string
 * of its BSON encoding under the key "savegame". Saving and loading are chains of callbacks. A
 * cloud save first loads the cloud copy and compares its RandHash with the data being saved, and
 * asks the user through Bootstrap to pick one when they differ. Main.ActiveSave is the shared
 * state these paths set, and CloudSaveDataLoadingSync reconciles the local and cloud copies
 * through four cases before calling onFinished.
 */
namespace GalriVo.DWU{
using System;
using System.IO;
using UniRx;
using UniRx.Triggers;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using UnityEngine;
using GalriVo.DWU.UI;

public static class SaveManager
{
    public enum Target
    {
        PlayerPrefs,
        iCloud,
        GooglePlayServices,
        SteamWork
    }

    static System.Action<UniRx.Unit> callbackUnit;
    static System.Action<string> callbackString;

    /// <summary>
    /// Json.NET writes BSON into the memory stream, and the bytes are copied out once Serialize
    /// returns; callers keep them as Base64, which Decode's callers undo.
    /// </summary>
    public static byte[] Encode(SaveData sd)
    {
        var stream = new MemoryStream();
        var writer = new BsonWriter(stream);
        var serializer = new JsonSerializer();
        serializer.Serialize(writer, sd);
        return stream.ToArray();
    }

    /// <summary>
    /// Empty input throws rather than returning null, so the load methods check for a missing key
    /// or an empty string before they decode.
    /// </summary>
    public static SaveData Decode(byte[] bytes)
    {
        if(bytes == null || bytes.Length <= 0)
        {
            throw new Exception("save game data null or empty");
        }

        var stream = new MemoryStream(bytes);
        var serializer = new JsonSerializer();
        var reader = new BsonReader(stream);
        return serializer.Deserialize<SaveData>(reader);
    }

    /// <summary>
    /// The timestamp and the cloud save happen at the call itself, while the PlayerPrefs write
    /// happens only when the returned observable is subscribed.
    /// </summary>
    public static IObservable<UniRx.Unit> RxSave(SaveData sd)
    {
        sd.LastModifiedTick = System.DateTime.Now.Ticks ;

        CloudSave(sd);

        return Observable.ReturnUnit().Do(_ =>
        {
            Save("savegame", System.Convert.ToBase64String(Encode(sd)), Target.PlayerPrefs);
        });
    }

    /// <summary>
    /// The timestamp is set at the call, but the cloud save of Main.ActiveSave runs only on
    /// subscription.
    /// </summary>
    public static IObservable<UniRx.Unit> RxSaveActive()
    {
        if(Main.ActiveSave == null)
            throw new System.NullReferenceException();

        Main.ActiveSave.LastModifiedTick = System.DateTime.Now.Ticks;

        return Observable.ReturnUnit().Do(_ =>
        {
            CloudSave(Main.ActiveSave);
        });
    }

    public static IObservable<UniRx.Unit> SaveToPlayerPrefs(SaveData sd)
    {
        return Observable.ReturnUnit().Do(_ =>
        {
            Save("savegame", System.Convert.ToBase64String(Encode(sd)), Target.PlayerPrefs);
        });
    }

    /// <summary>
    /// For example, an Android build gets GooglePlayServices; a platform not listed here, such as
    /// the editor, logs a warning and gets PlayerPrefs, so the "cloud" loads then take the
    /// PlayerPrefs branches of FileExists and Load.
    /// </summary>
    static Target GetCloudTarget()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return Target.GooglePlayServices;
            case RuntimePlatform.IPhonePlayer:
                return Target.iCloud;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
                return Target.SteamWork;
            default:
                Debug.LogWarning("GetCloudTarget unhandled platform: " + Application.platform + ", using default player preferences.");
                return Target.PlayerPrefs;
        }
    }

    public static void CloudSave(SaveData sd)
    {
        CloudFileExists("savegame", (bool exists) =>
        {
            LoadCloudSaveData((SaveData cloudSD) =>
            {
                var target = GetCloudTarget();

                // A missing cloud copy (null) is not a conflict, so a first save goes straight to
                // the else branch.
                if (cloudSD != null && String.Compare(sd.RandHash, cloudSD.RandHash) != 0)
                {
                    //there is a conflict, resolve it by asking user...
                    Bootstrap.Instance.ResolveSaveConflict(sd, cloudSD, (SaveData chosen) =>
                    {
                        // Compared before NewHash runs, while chosen still holds the hash it came
                        // back with; choosing the cloud copy leaves the running game state out of
                        // date, hence the restart below.
                        var cloud_wins=String.Compare(chosen.RandHash, cloudSD.RandHash) == 0;
                        //create new hash code
                        chosen.NewHash();
                        UnityEngine.Debug.LogFormat("CloudSave conflict resolved -- restart:{0}, hash:{1}", cloud_wins.ToString(), chosen.RandHash);
                        Save("savegame", System.Convert.ToBase64String(Encode(chosen)), target);
                        Main.ActiveSave = chosen; 
                        if(cloud_wins){
                            //we just have to restart 
                            Main.Restart();
                        }
                    });
                }
                else
                {
                    // The fresh hash is stored with the data and kept by Main.ActiveSave, so the
                    // next CloudSave sees equal hashes as long as this cloud write went through.
                    sd.NewHash();
                    Save("savegame", System.Convert.ToBase64String(Encode(sd)), target);
                    Main.ActiveSave = sd;
                    UnityEngine.Debug.LogFormat("Cloud hash:{0}", Main.ActiveSave.RandHash);
                }
            });
        });
    }

    /// <summary>
    /// Writes to the platform target with no conflict check and no new hash.
    /// </summary>
    public static void OverwriteCloudSave(SaveData sd)
    {
        var target = GetCloudTarget();
        Save("savegame", System.Convert.ToBase64String(Encode(sd)), target);
    }

    /// <summary>
    /// Cloud status and errors are only logged, so a failed cloud write never reaches the caller;
    /// an error from the enabled check below is dropped, which leaves only the local copy.
    /// </summary>
    static void Save(string filename, string data, Target target)
    {
        //always save local into player preferences first
        PlayerPrefsStore.Write(filename, data);

        CloudManager.GetInstance().IsCloudEnabled((bool enabled)=>{
            if(enabled){
                CloudManager.GetInstance().Write(filename, data, status =>
                {
                    Debug.Log("Save status:" + status);
                },
                error =>
                {
                    Debug.Log("Save failed:" + error);
                });               
            }
        }, _=>{} );
    }

    /// <summary>
    /// Reads PlayerPrefs directly; a missing key or a failed check gives null, not an exception
    /// from Decode.
    /// </summary>
    public static void LoadLocalSaveData(Action<SaveData> callback)
    {
        FileExists("savegame", Target.PlayerPrefs,
        exists =>
        {
            if (exists)
            {
                callback(Decode(System.Convert.FromBase64String(PlayerPrefs.GetString("savegame"))));
            }
            else
            {
                callback(null);
            }
        },
        error =>
        {
            callback(null);
        });
    }

    /// <summary>
    /// Gives null for each failure: a missing file, an error from the existence check, or an empty
    /// read, which includes cloud read errors because Load turns them into an empty string.
    /// </summary>
    public static void LoadCloudSaveData(Action<SaveData> callback)
    {
        var target = GetCloudTarget();
        FileExists("savegame", target,
        exists =>
        {
            if(exists)
            {
                Load("savegame", target,
                s =>
                {
                    if (string.IsNullOrEmpty(s))
                    {
                        callback(null);
                    }
                    else
                    {
                        callback(Decode(System.Convert.FromBase64String(s)));
                    }
                });
            }
            else
            {
                callback(null);
            }
        },
        error =>
        {
            callback(null);
        });
    }

    /// <summary>
    /// The PlayerPrefs branch calls back before Load returns; the cloud branch calls back whenever
    /// CloudManager answers.
    /// </summary>
    static void Load(string filename, Target target, Action<string> callback)
    {
        if (target == Target.PlayerPrefs)
        {
            callback(PlayerPrefsStore.Read(filename));
        }
        else
        {
            CloudManager.GetInstance().Read(filename, s => 
            {
                callback(s);
            },
            error =>
            {
                callback(string.Empty);
            });
        }
    }

    /// <summary>
    /// Errors are logged and reported as false, so a failed check looks the same as a missing file.
    /// </summary>
    public static void CloudFileExists(string filename, Action<bool> callback)
    {
        CloudManager.GetInstance().FileExists(filename, (bool exists) =>
        {
            callback(exists);
        },
        error =>
        {
            Debug.Log("cloud file exists error:" + error);
            callback(false);
        });
    }

    /// <summary>
    /// onError is called only on the cloud branch; the PlayerPrefs check has no error path here.
    /// </summary>
    public static void FileExists(string filename, Target target, Action<bool> callback, Action<string> onError)
    {
        if (target == Target.PlayerPrefs)
        {
            callback(PlayerPrefs.HasKey(filename));
        }
        else
        {
            CloudManager.GetInstance().FileExists(filename, (bool exists) =>
        {
            callback(exists);
        },
        error =>
        {
            onError(error);
        });
        }
    }


    public static void Init(){
        CloudManager.GetInstance().Init();
    }

    /// <summary>
    /// The local load finishes before the cloud load starts, and the cloud callback then picks a
    /// case by which copies exist.
    /// </summary>
    public static void CloudSaveDataLoadingSync(Action onFinished){

        Debug.Log("CloudSaveDataLoadingSync");

        //sync data between the local and cloud before any game scene loaded -- pause for attention modal until loading is done -- move on to game scene loading.
        LoadLocalSaveData(localSD=>{
            LoadCloudSaveData(cloudSD=>{
                // When both copies exist, equal hashes take the cloud copy silently; differing
                // hashes return early so that onFinished waits for the user's choice.
                if(localSD != null && cloudSD != null){
                    Debug.Log("CloudLoadSync case 1");
                    //the game has been saved to cloud and there is locally save data, compare and show modal only if they are different
                    if(String.Compare(localSD.RandHash, cloudSD.RandHash) != 0){
                        //show modal for user to choose between local or everything synced with the cloud
                        Bootstrap.Instance.ResolveLoadConflict(localSD, cloudSD, chosen=>{
                            Debug.Log("resolve chosen:" + chosen.RandHash);
                            Main.ActiveSave = chosen;  
                            OverwriteCloudSave(chosen);
                            onFinished();
                        });              
                        return;
                    }else{
                        Main.ActiveSave = cloudSD;
                    }
                }else if(localSD == null && cloudSD != null){
                    //this will happen if user deleted all local game data, load local save data and write it to the player preferences
                    Debug.Log("CloudLoadSync case 2");
                    Main.ActiveSave = cloudSD;
                    // Although the target is PlayerPrefs, Save still pushes to the cloud when
                    // cloud is enabled.
                    Save("savegame", System.Convert.ToBase64String(Encode(Main.ActiveSave)), Target.PlayerPrefs);
                }else if(localSD != null  && cloudSD == null){
                    Debug.Log("CloudLoadSync case 3");
                    //no cloud save is found, write local save to cloud
                    Main.ActiveSave = localSD;
                    // CloudSave runs asynchronously, so onFinished below can run before it
                    // finishes.
                    CloudSave(localSD);
                }else{  
                    Debug.Log("CloudLoadSync case 4");
                    //fresh start
                    Main.ActiveSave = SaveData.CreateNewSave();
                    CloudSave(Main.ActiveSave);
                }
                //we are done - pass through to the game load initial screen load
                onFinished();
            });
        });
    }
}
}
