using System;

namespace GalriVo.DWU
{
    /// <summary>
    /// Bit flags of the object groups GameRxUtil.GetGameObjects collects. The other names are
    /// unions of those bits.
    /// </summary>
    [Flags]
    public enum GameObjectType
    {
        GEM = 1,
        GRID = 2,
        GEM_BOARD = 4,
        WAVE = 8,
        NEUTRAL_OBJECT = 16,
        WAVE_SUCCESS_CONDITION = 32,
        PLAYER = 64,
        PLAYER_OBJECT = 128,
        ENEMY = 256,
        ENEMY_OBJECT = 512,
        ALL = 1023,

        Gem = GEM,
        /// <summary>Grid cells: they carry flags and skins from the wave's grids config beside the gems.</summary>
        Appendix = GRID,
        /// <summary>The wave object (story triggers) and the gem board (achievement tracker).</summary>
        STORY = WAVE | GEM_BOARD,
        /// <summary>The success and failure condition objects.</summary>
        CONDITIONS = WAVE_SUCCESS_CONDITION,
    }

    /// <summary>
    /// How a wave ended, or what the debug menu or settings dialog asks the wave loop to do next.
    /// </summary>
    public enum GameStatus
    {
        GS_NONE,
        GS_WIN,
        GS_LOSE,
        GS_RETRY,
        GS_RELOAD,
        GS_GO_STAGE,
        GS_GO_NEXT_WAVE,
        GS_EXIT,
    }

    /// <summary>
    /// Neighbour cells as flags; rows grow downward. GD_DOWN is the step set for moving a held gem
    /// cell by cell: the four cells it can swap with.
    /// </summary>
    [Flags]
    public enum GemDirection
    {
        LeftTop = 1,
        Top = 2,
        RightTop = 4,
        Left = 8,
        Right = 16,
        LeftBottom = 32,
        Bottom = 64,
        RightBottom = 128,
        GD_DOWN = Top | Left | Right | Bottom,
    }
}
