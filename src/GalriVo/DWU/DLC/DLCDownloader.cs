/*
 * Hands out one process-wide IDLCDownloader. GetInstance lazily creates a persistent GameObject
 * carrying this component, adds the downloader component that matches the requested Type, and
 * caches it statically, so later calls return that same downloader.
 */
using UnityEngine;
using System;


namespace GalriVo.DWU.DLC {
    public class DLCDownloader:MonoBehaviour {
        public const string DLCLiveServerURI = "https://dlc-server.example";

        public enum Type {
            Mock,
            Localhost,
            Live,
        }

        static DLCDownloader instance;
        static IDLCDownloader downloader;

        public DLCDownloader() {
        }

        void Start() {
            instance = this;
        }

        public static IDLCDownloader GetInstance(Type type) {
            // The first call fixes the implementation, and a later call with a different Type
            // still gets the cached one.
            if (downloader!=null)
                return downloader;
            if (instance==null) {
                var go = new GameObject("DLCDownloader");
                instance = go.AddComponent<DLCDownloader>();
                DontDestroyOnLoad(go);

            }
            switch(type) {
                case Type.Mock: downloader = instance.gameObject.AddComponent<DLCMockDownloader>(); break;
                case Type.Localhost: downloader = instance.gameObject.AddComponent<DLCHttpDownloader>(); break;
                case Type.Live: downloader = instance.gameObject.AddComponent<DLCHttpPackDownloader>(); break;
                default: throw new Exception("downloaded of type not yet implemented:" + type);
            }
            return downloader;
        }


    }
}
