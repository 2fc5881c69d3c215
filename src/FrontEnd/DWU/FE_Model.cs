using GalriVo.DWU;
using GalriVo.Utility;
using UnityEngine;
using UniRx;

namespace FrontEnd.DWU
{
    /// <summary>
    /// Static state shared between front-end scenes; values persist across scene loads for the
    /// whole session.
    /// </summary>
    public class FE_Model
    {
        public static string m_SelectedStoryPack = null;

        public static string m_SelectedStoryGameScene; // Current level scene to be loaded
        public static int m_SelectedStoryPackScrollSnapIndex; // Current StoryPack selected on StoryPack index screen

        public static Sprite m_BackgroundImage; // LoadScreen background image 
        public static Sprite m_ForegroundImage; // LoadScreen foreground image
        public static bool m_Completed; // End Story screen => continue button / Mission Log Score
        public static bool m_FinishedLevel; // If level has been 100% completed 
        public static StageNode m_LastStageNode = null;

        public static FE_Manager.InitState m_NextState;

        public static string m_SelectedPayModalStoryPack;

        /// <summary>
        /// Stores the pack for the pay modal alongside the next state, so the front end opens
        /// directly on that pack's purchase screen.
        /// </summary>
        public static void SetupNextStatePayModal( string packName )
        {
            m_NextState = FE_Manager.InitState.PayModal;
            m_SelectedPayModalStoryPack = packName;
        }
    }
}
