// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.MountAndBlade
{
    /// <summary>Counts the seconds of the current mission since it was made or last reset.</summary>
    public class BasicMissionTimer
    {
        private float _startTime;

        public BasicMissionTimer()
        {
            Reset();
        }

        public float ElapsedTime => (Mission.Current?.CurrentTime ?? 0f) - _startTime;

        public void Reset() => _startTime = Mission.Current?.CurrentTime ?? 0f;
    }
}
