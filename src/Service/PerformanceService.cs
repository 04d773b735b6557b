/*
 * Measures frame rate and tunes quality settings at runtime. Start builds a property list from the
 * active library entries and loads their saved values. It also builds the resolution list and
 * starts a 0.5 s sampling timer and a 60 s restart timer. Update adds up per-frame FPS. Each
 * sampling tick averages that sum into a ten-slot rolling window, stores its mean and variance in
 * the model, and lets high-priority properties adjust toward 30 FPS. Once a measurement window
 * ends, Update saves the properties, stops sampling and turns itself off until the restart timer
 * opens a new window.
 */
using UnityEngine;
using System.Collections.Generic;
using Ownion;
using Ownion.Service;
using Ownion.Model;
using Ownion.Type;
using ZalriRo.Model;
using ZalriRo.Type;


namespace ZalriRo.Service
{
    public class PerformanceService : AbstractService
    {
        /// <summary>
        /// Period of the repeating timer that reopens a measurement window.
        /// </summary>
        static float _performanceComputationDelay = 60.0f; 

        /// <summary>
        /// Frame time needed to end a window: 20 s for the first one, then 10 s for each later one
        /// (set in Update).
        /// </summary>
        static float _performanceComputationDuration = 20.0f; 
 

        PerformanceModel _performanceModel = null;
   
        Timer _timer = null;
        Timer _performanceComputationTimer = null;

        /// <summary>
        /// Frames counted since the last sampling tick.
        /// </summary>
        int _numFrame = 0;
        float _lastTime = 0;
        /// <summary>
        /// Sum of per-frame FPS values since the last sampling tick; divided by _numFrame on the
        /// tick.
        /// </summary>
        float _accu = 0;
        /// <summary>
        /// The ten latest half-second FPS averages, newest at index 0. They start at 30 so that
        /// early statistics are centred on the target.
        /// </summary>
        List<float> _fps = new List<float>{ 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 };

        PerformanceParameterLibrary _library = null;
        List<AbstractPerformanceProperty> _properties = new List<AbstractPerformanceProperty>();
        /// <summary>
        /// Real time elapsed in the current measurement window.
        /// </summary>
        float _totalTime = 0;

        // Constructor
        public PerformanceService(PerformanceParameterLibrary library)
            : base()
        {
            _library = library;
        }

        // Override AbstractService method

        public override void Start()
        {
            _performanceModel = GetModel<PerformanceModel>();
            // Only terrains present when Start runs are collected.
            _performanceModel.terrains = new List<Terrain>( GameObject.FindObjectsOfType<Terrain>() );
            _performanceModel.state = ModelState.READY_TO_USE;

            if (_library != null)
            {
                // Properties are added in this order, which is also the order in which they are
                // loaded, updated and saved.
                if (_library.qualitySettings.activate)
                    _properties.Add(new GraphicsLevelPerformanceProperty().Initialize(_library.qualitySettings, _performanceModel));
                if (_library.detailDensity.activate)
                    _properties.Add(new TerrainDetailDensityPerformanceProperty().Initialize(_library.detailDensity, _performanceModel));
                if (_library.distanceDensity.activate)
                    _properties.Add(new TerrainDetailDistancePerformanceProperty().Initialize(_library.distanceDensity, _performanceModel));
                if (_library.baseMapDistance.activate)
                    _properties.Add(new TerrainBaseMapDistPerformanceProperty().Initialize(_library.baseMapDistance, _performanceModel));
                if (_library.maximumLOD.activate)
                    _properties.Add(new TerrainMaximumHeightLODPerformanceProperty().Initialize(_library.maximumLOD, _performanceModel));
                if (_library.pixelError.activate)
                    _properties.Add(new TerrainPixelErrorPerformanceProperty().Initialize(_library.pixelError, _performanceModel));

                //specific camera layer
                for (int i = 0; i < _library.cameraZFarLayer.Count; ++i)
                {
                    if (_library.cameraZFarLayer[i].activate)
                        _properties.Add(new CameraLayerZFarPerformanceProperty().Initialize(_library.cameraZFarLayer[i], _performanceModel));
                }
            }

            // Saved values are loaded before any timer starts, so adjustments begin from them.
            for (int i = 0; i < _properties.Count; ++i)
                _properties[i].Load();

            ComputePossibleResolution();

 
			// Without this, the first frame delta in Update would be measured from zero.
			_lastTime = Time.realtimeSinceStartup;

            _performanceComputationTimer = new Timer(_performanceComputationDelay, true);
			_performanceComputationTimer.ticked.Bind (PerformanceComputationTimerTicked);
			_performanceComputationTimer.Start ();

			_timer = new Timer (0.5f, true);
			_timer.ticked.Bind (TimerTickedHandler);
			_timer.Start ();
		}


        /// <summary>
        /// Reopens a measurement window. It clears the accumulators, resets the FPS window to 30
        /// and rebinds the handler that Update unbound. It then restarts sampling and Update.
        /// </summary>
        void PerformanceComputationTimerTicked(Timer timer)
        { 
            _numFrame = 0;
            _accu = 0;
            for ( int i = 0; i < _fps.Count; ++i)
                _fps[i] = 30;
            _lastTime = Time.realtimeSinceStartup;

            _timer.ticked.Bind(TimerTickedHandler);
            _timer.Start();
            ChangeUpdateMode(ServiceUpdateMode.UPDATE_USING_SERVICEMANAGER);
        }


        /// <summary>
        /// The static flag builds the list once, even if the service starts again. Steps 10 to 7
        /// give scales of 1.0, 0.9, 0.8 and 0.7; a 1920x1080 screen yields 1920x1080, 1728x972,
        /// 1536x864 and 1344x756.
        /// </summary>
        void ComputePossibleResolution()
        {
            if (!PerformanceModel.resolutionInitialized)
            {
                PerformanceModel.resolutionInitialized = true;
                PerformanceModel.startResolution = Screen.currentResolution;
                float width = PerformanceModel.startResolution.width;
				float height = PerformanceModel.startResolution.height;
                for (int step = 10; step >= 7; --step)
					PerformanceModel.resolutions.Add (new ScreenResolution((int)(height * step / 10), (int)(width * step / 10)));
            }
        }

        public override void Update()
        {
            if (_timer != null)
            {
                // Instant FPS is the reciprocal of the frame delta; a 0.02 s frame adds 50.
                _accu += (1f / (Time.realtimeSinceStartup - _lastTime));
                _numFrame++;
                _totalTime += Time.realtimeSinceStartup - _lastTime;
                _lastTime = Time.realtimeSinceStartup;


                // After the first window, the duration becomes 10 s. Because the field is static,
                // this also holds for later instances.
                if ( _totalTime > _performanceComputationDuration)
                {
                    _totalTime = 0;
                    _performanceComputationDuration = 10.0f; 

                    for (int i = 0; i < _properties.Count; ++i)
                        _properties[i].Save();

                    // Unbinding and stopping the sampling timer ends all adjustment until the
                    // restart timer ticks.
                    _timer.ticked.Unbind(TimerTickedHandler);
                    _timer.Stop();
                    ChangeUpdateMode(ServiceUpdateMode.NO_UPDATE);
                }
            }
        }


		private void TimerTickedHandler( Timer timer ) { 
			// Inserting at the front and removing index 10 keeps exactly ten slots, dropping the
			// oldest.
			_fps.Insert( 0, _accu / _numFrame );
			_fps.RemoveAt ( 10 );
			_numFrame = 0;
			_accu = 0;

			// Compute esp and variance and message to modelPerformance
			ComputeFpsIndicator();

            // Reset and filter performance properties by priority
            List<AbstractPerformanceProperty> properties = new List<AbstractPerformanceProperty>();

            for (int i = 0; i < _properties.Count; ++i)
            {
                // The argument is the shortfall from 30 FPS; a mean of 24 gives 6, and a mean
                // above 30 gives a negative value.
                _properties[i].UpdatePriority(30f - _performanceModel.esperance);

                // Properties below 0.8 are marked skipped. The rest have their skip reset and then
                // compute and apply a delta from the shortfall and the variance.
                if (_properties[i].GetPriority() >= 0.8f)
                    properties.Add(_properties[i]);
                else
                    _properties[i].Skipped();
            }



            for (int i = 0; i < properties.Count; ++i )
            {
                properties[i].ResetSkip();
                properties[i].ComputeDelta(30f - _performanceModel.esperance, _performanceModel.variance);
                properties[i].ApplyDelta();
            }
                       
           
            // Exact comparison works because the duration is only ever assigned 20 or 10. The
            // check is true only after the first window ends, so resolution changes happen from
            // the second window on.
            if (_performanceComputationDuration == 10.0f)
                ComputeResolution();
		}

		private void ComputeFpsIndicator(){
			// Mean of the ten slots; nine values of 30 and one of 20 give 29. The variance divides
			// by 10, so that same window gives (9×1 + 81) / 10 = 9.
			float esperance = (_fps[0] + _fps[1] +_fps[2] +_fps[3] +_fps[4] +_fps[5] +_fps[6] +_fps[7] +_fps[8] +_fps[9]) / 10 ; 
			float variance = 0;
			for (int i = 0; i < _fps.Count; ++i) {
				variance = variance + ( _fps[i] - esperance)*( _fps[i] - esperance);
			}
			variance /= 10f ;

			_performanceModel.esperance = esperance;
			_performanceModel.variance = variance;
			// Sent after both model fields are written, so listeners read consistent values.
			_performanceModel.statisticDataChanged.Execute (true);
		}

        private void ComputeResolution()
        {
            // A downgrade needs a steady frame rate (variance at most 0.5), a mean below 21 and at
            // least one property. Each Discretize result is cast to its enum integer (MM=0 to
            // PP=4) and averaged. For example, MM, M and E give (0+1+2)/3 = 1, which is at most M,
            // so the resolution drops one step.
            if (_performanceModel.variance <= 0.5f && _properties.Count > 0)
            {
                if (_performanceModel.esperance < 21f)
                {
                    float globalPerf = 0.0f;
                    for (int i = 0; i < _properties.Count; ++i)
                    {
                        globalPerf += (int)_properties[i].Discretize();
                    }
                    globalPerf /= _properties.Count;
                    _performanceModel.globalPerformanceScore = globalPerf;

                    if (globalPerf <= (float)DiscretResultEnum.M)
                        _performanceModel.DowngradeResolution();
                }
                
            }
        }


        /// <summary>
        /// Pauses both timers and saves every property; the update mode is left unchanged.
        /// </summary>
        public override void Stop()
        {
            if (_performanceComputationTimer != null)
                _performanceComputationTimer.Pause();
            if ( _timer != null)
                _timer.Pause();
            
            for ( int i = 0; i < _properties.Count; ++i )
                _properties[i].Save();
        }

        public override void Resumed()
        {
            if (_performanceComputationTimer != null)
                _performanceComputationTimer.Resume();
            if (_timer != null)
                _timer.Resume();
        }

        public override void Paused()
        {
            if (_performanceComputationTimer != null)
                _performanceComputationTimer.Pause();
            if (_timer != null)
                _timer.Pause();
        }

        /// <summary>
        /// Disposes the timers without saving the properties.
        /// </summary>
        public override void Destroy()
        {
            if (_performanceComputationTimer != null)
                _performanceComputationTimer.Dispose();
            if (_timer != null)
                _timer.Dispose();
        }
    }
}
