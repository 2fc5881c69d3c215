// Stand-in for the game's analytics service client (AnalyticsManager, as GalriVo.DWU's code calls it). The service is
// not rebuilt: each event is written to the log (Debug.Log) with its values and the stage and wave it belongs to.
using UnityEngine;

namespace GalriVo.DWU
{
    public static class AnalyticsManager
    {
        static void Send(string name, string values)
        {
            Debug.Log("[Analytics] " + name + " " + values);
        }

        public static class Stage
        {
            static string s_Path = string.Empty;

            public static void Init(string path) { s_Path = path; Send("Stage.Init", "stage=" + path); }
            public static void Play() { Send("Stage.Play", "stage=" + s_Path); }
            public static void Win() { Send("Stage.Win", "stage=" + s_Path); }
        }

        public static class Wave
        {
            static string s_Path = string.Empty;
            static int s_Wave;

            static void Send(string name, string values = "")
            {
                AnalyticsManager.Send("Wave." + name, "stage=" + s_Path + " wave=" + s_Wave + values);
            }

            public static void Init(string path, int wave) { s_Path = path; s_Wave = wave; Send("Init"); }
            public static void Play() { Send("Play"); }
            public static void AddTurn() { Send("AddTurn"); }
            public static void AddMoveGemStep() { Send("AddMoveGemStep"); }
            public static void UseAbility(int abilityId) { Send("UseAbility", " ability=" + abilityId); }
            public static void StopTimer() { Send("StopTimer"); }
            public static void Win() { Send("Win"); }
            public static void Lose() { Send("Lose"); }
            public static void Retry() { Send("Retry"); }
        }
    }
}
