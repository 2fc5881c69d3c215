/*
 * Gives the front end its scene names and the folder paths its data is read from, as read-only
 * static string properties. FE_HomeView is where FE_GameLoader.back returns, and
 * FE_StartingPanoply is the scene FE_LoadingScreen loads when its intro ends.
 */
using UnityEngine;

namespace FrontEnd.DWU
{
    public static class FE_Constants
    {
        public static string FE_HomeView
        {
            get { return "FE_HomeView"; }
        }

        public static string FE_StartScreen
        {
            get { return "FE_StartScreen"; }
        }

        public static string FE_AudioScreen
        {
            get { return "FE_AudioScreen"; }
        }

        public static string FE_StartingPanoply
        {
            get { return "FE_StartingPanoply"; }
        }

        /// <summary>
        /// Each path ends in a slash, so a file name can be appended to it directly.
        /// </summary>
        public static string FE_PATH_COVERS
        {
            get { return "Data/Covers/"; }
        }

        public static string FE_PATH_INNERCOVERS
        {
            get { return "Data/InnerCovers/"; }
        }

        public static string FE_PATH_LOADINGSCREENS
        {
            get { return "Data/LoadingScreens/"; }
        }

        public static string FE_PATH_CONTRIBUTORS
        {
            get { return "Data/Contributors/"; }
        }

        public static string FE_PATH_PAYMODALS
        {
            get { return "Data/PayModals/"; }
        }

	}
}
