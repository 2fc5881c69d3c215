/*
 * On start, logs a message, gets the Google Play OBB downloader from its manager and assigns the
 * licence public key to it.
 */
using UnityEngine;

public class DownloadObbExample : MonoBehaviour {

	private IGooglePlayObbDownloader m_obbDownloader;

	// Use this for initialization
	void Start () {
		Debug.Log("Starting OBB Downloader...");

		m_obbDownloader = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader ();

		m_obbDownloader.PublicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
	}
}
