/*
 * Fans one profiling session out to a list of IProfilerStatistics collectors and wraps their
 * output in log banners that carry the scope string given at construction. A caller registers
 * collectors, calls Start once, Update every frame, then End and Print. Each call is forwarded to
 * the collectors in registration order. The collectors share no state through this class, so each
 * one keeps and reports its own figures.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Game.PerformanceProfiler
{
	public class GameProfiler
	{
		private enum EGP_LEVEL
		{
			EGPL_NORMAL = 0,
			EGPL_CRITICAL,
			EGPL_MINMAX,
			EGPL_TOTAL,
		}
		
		private enum EGP_CATEGORY
		{
			EGPC_MEMORY = 1,
			EGPC_TOTAL = 1,
		}

		private string _strScope = null;
		private List<IProfilerStatistics> _listStatistics = new List<IProfilerStatistics>() ;


		public GameProfiler(string scope)
		{
			_strScope = scope;
		}

        /// <summary>
        /// Registering the same instance twice does nothing, so a collector never gets a call twice
        /// in one step.
        /// </summary>
        public void RegisterStatistics(IProfilerStatistics statistics)
        {
            if (_listStatistics.Contains(statistics))
            { return; }

            _listStatistics.Add(statistics);
        }

        /// <summary>
        /// Removing an instance that was never registered does nothing.
        /// </summary>
        public void UnRegisterStatistics(IProfilerStatistics statistics)
        {
            if (!_listStatistics.Contains(statistics))
            { return; }

            _listStatistics.Remove(statistics);
        }

		public void Start()
		{
			Debug.Log("******************* Game Profiler Start : " + _strScope + " *******************");

            for (int i = 0; i < _listStatistics.Count; i++)
            {
                // The list accepts a null entry, because Contains and Add take null. Null entries
                // are skipped here and in every other forwarding loop.
                if (_listStatistics[i] == null)
                { continue; }

                _listStatistics[i].Start();
            }
		}

		public void Update()
		{
            for (int i = 0; i < _listStatistics.Count; i++)
            {
                if (_listStatistics[i] == null)
                { continue; }

                _listStatistics[i].Update();
            }
		}

		public void End()
		{
			Debug.Log("******************* Game Profiler End : " + _strScope + " *******************");

            for (int i = 0; i < _listStatistics.Count; i++)
            {
                if (_listStatistics[i] == null)
                { continue; }

                _listStatistics[i].End();
            }
		}

		public void Print()
		{
			// The begin and end banners carry the scope, so results from different scenes can be
			// told apart in the log.
			Debug.Log("=================== Game Profiler Result Begin : " + _strScope + " ===================");

            for (int i = 0; i < _listStatistics.Count; i++)
            {
                if (_listStatistics[i] == null)
                { continue; }

                _listStatistics[i].Print();
            }

            Debug.Log("=================== Game Profiler Result End : " + _strScope + " ===================");
        }

		
	}
}
