/*
 * Shows performance statistics in a UI Text. Initialize clears the text and subscribes to the
 * model's statisticDataChanged signal, but only if a PerformanceModel exists. Each signal rebuilds
 * the whole text from the model's FPS mean and variance, the current resolution entry, the quality
 * level and the terrain values.
 */
using 	UnityEngine;
using 	UnityEngine.UI;
using	UnityEngine.EventSystems ; 
using 	Ownion;
using 	Ownion.Model;
using 	Ownion.Mediator;
using 	ZalriRo.Model;

namespace ZalriRo.Mediator
{
	public class PerformanceDebugMediator : AbstractMediator
	{
		private	PerformanceModel		_performanceModel = null;
		/// <summary>
		/// Must be assigned before Initialize runs whenever the model exists, since both Initialize
		/// and the handler write to it.
		/// </summary>
		public					Text	t = null;

		public override void 	Initialize()
		{
            if (ModelExists<PerformanceModel>())
            {
                t.text = "";
                _performanceModel = GetModel<PerformanceModel>();
                _performanceModel.statisticDataChanged.Bind(PerformanceChangedHandler);
            }
		}

		/// <summary>
		/// The bool argument is ignored; the text is rebuilt from scratch on every call.
		/// </summary>
		public void				PerformanceChangedHandler( bool a )
		{             
			t.text =  "FPS Esperance : " + _performanceModel.esperance.ToString() + "\n";
			t.text += "FPS Variace : "	+ _performanceModel.variance.ToString() + "\n";
            // Reads the static resolution list, which PerformanceService.Start fills before
            // starting the timers whose ticks raise this signal.
            t.text += "Screen : " + PerformanceModel.resolutions[PerformanceModel.resolutionIndex].width + "x" + PerformanceModel.resolutions[PerformanceModel.resolutionIndex].height + "\n";
			t.text += "QualityLevel : TextureLevel=" + _performanceModel.graphicMode + "  GlobalPerformance=" + _performanceModel.globalPerformanceScore + "\n";
			t.text += "Terrain Detail: distance=" + _performanceModel.detailDistance + " density=" + _performanceModel.detailDensity + "\n"; 
			t.text += "Terrain Mesh: pixelError=" + _performanceModel.pixelError + " maxLOD=" +  _performanceModel.heightmapMaximumLOD + "\n";
			t.text += "Terrain Texture: basemapDist=" + _performanceModel.basemapDistance + "\n";

		}


	}
}
