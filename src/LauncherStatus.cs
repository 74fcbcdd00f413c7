/*
 * Names four launcher states: ready, failed, and two kinds of downloading.
 */
namespace GameLauncher
{
    internal enum LauncherStatus
    {
        ready,
        failed,
        downloadingGame,
        downloadingUpdate
    }
}
