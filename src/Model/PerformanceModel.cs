/*
 * Holds the performance state that PerformanceService writes and the debug mediator reads. Static
 * fields keep the screen resolution list and the current position in it across model instances.
 * Instance fields hold FPS statistics, the scene terrains and the current tuning values, several
 * of which start at -1. The signal tells listeners that the statistics have been updated.
 */
using UnityEngine;
using Ownion.Model;
using Ownion.Type;
using Signal;
using System;
using System.Collections.Generic;

namespace ZalriRo.Model
{
	public class ScreenResolution {
		public int height = 0;
		public int width = 0;

		/// <summary>
		/// Takes height first, then width.
		/// </summary>
		public ScreenResolution( int h, int w ){
			height = h;
			width = w;
		}
	}

    public class PerformanceModel : AbstractStateModel
    {
	    // data and signal

        internal static bool                resolutionInitialized = false;
        internal static Resolution          startResolution = new Resolution();
        /// <summary>
        /// Ordered from largest to smallest: index 0 is the start resolution and each later entry
        /// is 10% smaller, down to 70%.
        /// </summary>
        internal static List<ScreenResolution>     resolutions = new List<ScreenResolution>();
        /// <summary>
        /// Only ever increases, in DowngradeResolution.
        /// </summary>
        internal static int                 resolutionIndex = 0;

        Signal<bool>	_statisticDataChanged = new Signal<bool>();


	    public	Signal<bool>	statisticDataChanged
	    {
		    get {return _statisticDataChanged;}
	    }

	    internal float							esperance = 0;
		internal float							variance = 0;
		/// <summary>
		/// Taken from Unity's quality level at the time the model is created.
		/// </summary>
		internal int                            graphicMode = QualitySettings.GetQualityLevel();
		internal List<Terrain>					terrains = null;
		internal float							detailDistance = -1;
		internal float							detailDensity = -1;
		internal float							pixelError = -1;
		internal float							basemapDistance = -1;
		internal int							heightmapMaximumLOD = -1;
		internal float							globalPerformanceScore = 0;

        /// <summary>
        /// Moves one entry down the list and switches to that size in fullscreen; at the last entry
        /// it does nothing. For example, a 1920x1080 start at index 0 becomes 1728x972 at index 1.
        /// </summary>
        public void DowngradeResolution()
        {
            if (resolutionIndex + 1 < resolutions.Count)
            {
                ++resolutionIndex;
                Screen.SetResolution(resolutions[resolutionIndex].width, resolutions[resolutionIndex].height, true);
            }
        }

        public override void Reset()
        {
            // The signal is disposed before the base reset.
            _statisticDataChanged.Dispose();
            base.Reset();
        }

        public override void Destroy()
        {
            _statisticDataChanged.Dispose();
            base.Destroy();
        }
	}
}
