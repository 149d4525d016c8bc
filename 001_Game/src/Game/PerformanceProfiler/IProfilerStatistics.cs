namespace Game.PerformanceProfiler
{
    /// <summary>
    /// One kind of measurement that a GameProfiler drives: Start when profiling starts, Update each
    /// frame, End when it stops, Print to log the result.
    /// </summary>
    public interface IProfilerStatistics
    {
        void Start();
        void Update();
        void End();
        void Print();
    }
}
