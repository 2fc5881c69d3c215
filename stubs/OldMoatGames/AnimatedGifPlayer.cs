// Stand-in for OldMoatGames' AnimatedGifPlayer: nothing is decoded or drawn. The gif is ready on the first frame it
// runs (OnReady is raised then, after every Start of that frame), stopped until Play, and Pause stops it again.
using System;
using UnityEngine;

namespace OldMoatGames
{
    public enum GifPlayerState { Loading, Stopped, Playing }

    public class AnimatedGifPlayer : MonoBehaviour
    {
        public event Action OnReady;

        public GifPlayerState State { get; private set; }

        public void Play() { if (State != GifPlayerState.Loading) State = GifPlayerState.Playing; }
        public void Pause() { if (State != GifPlayerState.Loading) State = GifPlayerState.Stopped; }

        void Update()
        {
            if (State != GifPlayerState.Loading) return;
            State = GifPlayerState.Stopped;
            if (OnReady != null) OnReady();
        }
    }
}
