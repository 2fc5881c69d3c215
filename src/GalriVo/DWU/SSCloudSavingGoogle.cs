/*
 * Stores cloud saves through the Google Play Games saved-game client, behind the same callback
 * interface as the in-memory version. FileExists fetches every saved game and compares names
 * exactly. Read and Write each open the named file with conflict resolution that keeps the
 * original, then read or commit UTF-8 bytes. Private helpers offer the same existence check and
 * read as UniRx observables, one of them by polling a coroutine each frame. Results arrive later,
 * inside the client's callbacks, rather than before the public methods return.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using UniRx;
using System.Threading;
using System.Diagnostics;

namespace GalriVo.DWU
{
    
    public class SSCloudSavingGoogle : ISSCloudSaving
    {
        private static SSCloudSavingGoogle instance;
        private static readonly string CloudFilename = "savegame";

        private SSCloudSavingGoogle()
        {
        }

        public static SSCloudSavingGoogle GetInstance()
        {
            if (instance == null) {
                instance = new SSCloudSavingGoogle();
            }

            return instance;
        }

        ~SSCloudSavingGoogle()
        {
        }

        public void Init()
        {
        }

        public void IsCloudEnabled(Action<bool> callback, Action<string> onError)
        {
            // The conditions short-circuit, so PlayGamesPlatform.Instance is checked for null
            // before IsAuthenticated is called on it; being in the editor alone is enough to
            // answer false.
            if (Application.isEditor || !Social.localUser.authenticated ||
                PlayGamesPlatform.Instance == null || !PlayGamesPlatform.Instance.IsAuthenticated()) { 
                callback(false);
            } else {
                callback(true);
            }
        }
            
        public void DoFileList(Action<List<string>> callback)
        {
            ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;

            // Keeps only the filename from each metadata entry, in the order the client returned
            // them.
            sgc.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, (SavedGameRequestStatus status, List<ISavedGameMetadata> files) => {
                List<string> filenames = new List<string>();
                foreach (ISavedGameMetadata f in files) {
                    filenames.Add(f.Filename);
                }
                callback(filenames);
            });
        }
            
        private IObservable<bool> getFileExists(string filename)
        {
            UnityEngine.Debug.Log("exec getFileExists:" + filename);

            // Wraps the coroutine below so each subscription runs its own fetch and receives one
            // bool.
            return Observable.FromCoroutine<bool>((observer, cancellationToken) => fileExists(filename, observer, cancellationToken));
        }

        IEnumerator fileExists(string filename, IObserver<bool> observer, CancellationToken cancellationToken)
        {
            UnityEngine.Debug.Log("exec fileExists:" + filename);

            bool finished = false;
            bool found = false;
            ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;

            // The callback only sets found and finished, which the loop below polls, so the
            // coroutine never blocks the main thread.
            sgc.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, (SavedGameRequestStatus status, List<ISavedGameMetadata> files) => {
                UnityEngine.Debug.LogFormat("fetch status:{0}, count:{1}", status.ToString(), files.Count);
                
                // find the file with the same name
                foreach (ISavedGameMetadata f in files) {
                    UnityEngine.Debug.LogFormat("comparing filename:{0}", f.Filename);
                    // string.Compare without options is culture-sensitive and case-sensitive, so
                    // "Save" and "save" count as different files.
                    if (string.Compare(f.Filename, filename) == 0) {
                        found = true;
                        break;
                    }
                }

                UnityEngine.Debug.Log("file was found:" + found);
                finished = true;
            });

            UnityEngine.Debug.Log("fileExists preparing to yield");
            // Yields one frame at a time until the fetch callback has run or the subscription is
            // cancelled.
            while (!finished && !cancellationToken.IsCancellationRequested)
            {
                yield return null;
            }

            // After cancellation the observer gets neither a value nor completion.
            if (cancellationToken.IsCancellationRequested) {
                yield break;
            }

            observer.OnNext(found);
            observer.OnCompleted();
        }

        private IObservable<bool> rxFileExists(string filename)
        {
            // In the editor the client is never touched, and the stream emits false at once.
            if (Application.isEditor) {
                return Observable.Return(false);
            }

            UnityEngine.Debug.Log("rxFileExists case 1");

            // The fetch starts only when something subscribes, once per subscription; its callback
            // emits the result and then completes.
            return Observable.Create<bool>(observer => {
                UnityEngine.Debug.Log("rxFileExists case 2");
                ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;

                sgc.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, (SavedGameRequestStatus status, List<ISavedGameMetadata> files) => {
                    UnityEngine.Debug.LogFormat("fetch status:{0}, count:{1}", status.ToString(), files.Count);

                    bool found = false;

                    // find the file with the same name
                    foreach (ISavedGameMetadata f in files) {
                        UnityEngine.Debug.LogFormat("filename:{0}", f.Filename);
                        if (string.Compare(f.Filename, filename) == 0) {
                            found = true;
                            break;
                        }
                    }

                    observer.OnNext(found);
                    observer.OnCompleted();
                });

                // The disposable does nothing, so unsubscribing does not stop a fetch already
                // started.
                return Disposable.Create(() => {
                });

            });
        }

        private IObservable<byte[]> rxOpenForRead(string filename)
        {
            UnityEngine.Debug.Log("exec rxOpenForRead:" + filename);

            if (Application.isEditor) {
                // In the editor the stream emits one empty byte array instead of opening anything.
                return Observable.Return(new byte[0]);
            }

            return Observable.Create<byte[]>(observer =>
            {
                UnityEngine.Debug.Log("rxOpenFor read case 1");
                ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;
                // UseOriginal settles any conflict by keeping the original version, and this read
                // uses that resolved metadata.
                sgc.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, 
                    ConflictResolutionStrategy.UseOriginal, (SavedGameRequestStatus status, ISavedGameMetadata meta) => {
                        UnityEngine.Debug.Log("open read status:" + status.ToString());
                        // A failed open ends the stream with an error and skips the read, so no
                        // bytes are emitted.
                        if (status != SavedGameRequestStatus.Success) {
                            observer.OnError(new Exception("open request status error:" + status.ToString()));
                            return;
                        }
                        // The second asynchronous step reads the opened file's contents; only a
                        // successful read emits the bytes and completes.
                        sgc.ReadBinaryData(meta, (SavedGameRequestStatus readStatus, byte[] bytes) => {
                            UnityEngine.Debug.Log("read binary status:" + readStatus.ToString());
                            if (readStatus != SavedGameRequestStatus.Success) {
                                observer.OnError(new Exception("read request status error:" + readStatus.ToString()));
                                return;
                            }
                            observer.OnNext(bytes);
                            observer.OnCompleted();
                        });

                    });

                return Disposable.Create(() => {
                });
            });
        }


        public void FileExists(string filename, Action<bool> callback, Action<string> onError)
        {
            bool found = false;

            // Both checks report failure through onError and return at once, without calling
            // callback.
            if (!Social.localUser.authenticated) {
                UnityEngine.Debug.Log("No authenticate");
                onError("Without authenticate");
                return;
            }

            ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;
            if (sgc == null) {
                onError("SavedGameClient is null");
                return;
            }
            // found is captured by the lambda and set inside it, and callback runs only after the
            // list has been scanned.
            sgc.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, (SavedGameRequestStatus status, List<ISavedGameMetadata> files) => {
                UnityEngine.Debug.LogFormat("fetch status:{0}, count:{1}", status.ToString(), files.Count);
                // find the file with the same name
                foreach (ISavedGameMetadata f in files) {
                    UnityEngine.Debug.LogFormat("comparing filename:{0}", f.Filename);
                    if (string.Compare(f.Filename, filename) == 0) {
                        found = true;
                        break;
                    }
                }
                callback(found);
            });
        }

        public void Read(string filename, Action<string> callback, Action<string> onError)
        {
            ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;
            if (sgc == null) {
                onError("ISavedGameClient is null");
                return;
            }

            // Opens the file and then reads it in two nested asynchronous steps, so callback or
            // onError fires only after both finish.
            sgc.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, 
                ConflictResolutionStrategy.UseOriginal, (SavedGameRequestStatus status, ISavedGameMetadata meta) => {
                    UnityEngine.Debug.Log("read conflict status:" + status.ToString());
                    sgc.ReadBinaryData(meta, (SavedGameRequestStatus readStatus, byte[] bytes) => {
                        if (readStatus == SavedGameRequestStatus.Success) {
                            // Decodes as UTF-8, the same encoding Write uses, so a string survives
                            // a write-then-read round trip.
                            callback(Encoding.UTF8.GetString(bytes));
                        } else {
                            onError("read request status error:" + readStatus.ToString());
                        }
                    });
                    
                });
        }

        public void Write(string filename, string data, Action<bool> callback, Action<string> onError)
        {
            UnityEngine.Debug.Log("exec Write...");
            ISavedGameClient sgc = PlayGamesPlatform.Instance.SavedGame;
            if (sgc == null) {
                onError("ISavedGameClient is null");
                return;
            }

            sgc.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, 
                ConflictResolutionStrategy.UseOriginal, (SavedGameRequestStatus status, ISavedGameMetadata meta) => {
                    UnityEngine.Debug.Log("open write status:" + status.ToString());
                    // The description carries the local time of this save; the builder returns a
                    // builder again, so its result must be reassigned.
                    SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                    builder = builder.WithUpdatedDescription("Saved at: " + DateTime.Now);
                    SavedGameMetadataUpdate updatedMetadata = builder.Build();

                    // Commits the UTF-8 bytes of data as the file's new content along with the
                    // metadata update; callback(true) runs only on success, and any other status
                    // goes to onError.
                    sgc.CommitUpdate(meta, updatedMetadata, Encoding.UTF8.GetBytes(data), (SavedGameRequestStatus commitStatus, ISavedGameMetadata committedMeta) => {
                        if (commitStatus == SavedGameRequestStatus.Success) {
                            callback(true);
                        } else {
                            onError("write request status error:" + commitStatus.ToString());
                        }
                    });
                });
        }
    }
}
