/*
 * Adaptive graphics properties that each own one rendering setting and move it up or down from
 * frame-rate statistics. A PerformanceParameterLibrary asset holds one
 * PerformancePropertyParameters set per property. Initialize copies that set, keeps the shared
 * Model.PerformanceModel and records the setting's current engine value. ComputeDelta turns an FPS
 * delta and variance into a step through two curves and caches it, and ApplyDelta applies the
 * cached step when it reaches the threshold and marks the property dirty. Discretize grades the
 * current value into five DiscretResultEnum levels, UpdatePriority and the skip counter rank
 * properties against each other, and Save and Load keep the value in PlayerPrefs.
 */
using Signals;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ZalriRo.Type
{

    #region POCOs
    /// <summary>
    /// Tuning data for one property, serialized into the library asset; Initialize copies it field
    /// by field into a property.
    /// </summary>
    [Serializable]
    public class PerformancePropertyParameters
    {

        public bool activate = true;
        public AnimationCurve deltaEsperanceCurve = new AnimationCurve();
        public AnimationCurve varianceCurve = new AnimationCurve();
        public AnimationCurve priorityCurve = new AnimationCurve();
        /// <summary>
        /// Discretize reads entries [0] to [3], so the list needs at least four values or it
        /// throws; which direction counts as better depends on whether the subclass compares with
        /// &lt;= or &gt;=.
        /// </summary>
        public List<float> discretization = new List<float>();
        public float priorityFactor = 1f;
        /// <summary>
        /// Minimum absolute step that ApplyDelta acts on; at the default 0 every step passes,
        /// including a zero step.
        /// </summary>
        public float threshold = 0f;
        /// <summary>
        /// Divides the skip count in UpdatePriority: with 30, every 30 skips add 1 to the priority
        /// multiplier.
        /// </summary>
        public float skipFactor = 30f;
        /// <summary>
        /// Index into each camera's layerCullDistances, read only by the camera property; it must
        /// name a real layer, and the default -1 makes the camera Initialize throw.
        /// </summary>
        public int layer = -1;
    }
    #endregion

    /// <summary>
    /// Asset holding one parameter set per setting; cameraZFarLayer holds one set per culling
    /// layer, and each set gives its layer through its layer field.
    /// </summary>
    public class PerformanceParameterLibrary : ScriptableObject
    {
        [Header("QualitySettings")]
        public PerformancePropertyParameters qualitySettings = new PerformancePropertyParameters();

        [Header("Terrain")]
        public PerformancePropertyParameters detailDensity = new PerformancePropertyParameters();
        public PerformancePropertyParameters distanceDensity = new PerformancePropertyParameters();
        public PerformancePropertyParameters baseMapDistance = new PerformancePropertyParameters();
        public PerformancePropertyParameters maximumLOD = new PerformancePropertyParameters();
        public PerformancePropertyParameters pixelError = new PerformancePropertyParameters();

        [Header("Camera Z Far")]
        public List<PerformancePropertyParameters> cameraZFarLayer = new List<PerformancePropertyParameters>();
    }

    #region Property Classes
    /// <summary>
    /// Shared state and contract for one tunable setting: ComputeDelta caches a step, ApplyDelta
    /// consumes it, and Discretize grades the result.
    /// </summary>
    public abstract class AbstractPerformanceProperty
    {
        /// <summary>
        /// Curves and the limit list are reference types, so the property shares those objects with
        /// the asset. threshold is not read here; each subclass reads it after calling this base
        /// method. Returns this so a call can be chained.
        /// </summary>
        public virtual AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            _deltaEsperanceCurve = parameters.deltaEsperanceCurve;
            _varianceCurve = parameters.varianceCurve;
            _discretLimits = parameters.discretization;
            _priorityCurve = parameters.priorityCurve;
            _model = model;
            _priorityFactor = parameters.priorityFactor;
            _skipFactor = parameters.skipFactor;
            _layerId = parameters.layer;

            return this;
        }

        /// <summary>
        /// Set by ApplyDelta when a step is applied, cleared once Discretize has re-graded. Because
        /// it starts false, Discretize returns the initial E until the first step is applied.
        /// </summary>
        protected bool _dirty = false;
        protected DiscretResultEnum _currentDiscretResult = DiscretResultEnum.E;

        protected AnimationCurve _deltaEsperanceCurve = null;
        protected AnimationCurve _priorityCurve = null;
        protected AnimationCurve _varianceCurve = null;
        protected List<float> _discretLimits = null;
        protected Model.PerformanceModel _model = null;
        protected float _priorityFactor = 1f;
        /// <summary>
        /// Count of Skipped calls since ResetSkip; it is a float so that the division in
        /// UpdatePriority is not integer division.
        /// </summary>
        protected float _numSkip = 0f;
        protected float _skipFactor = 1f;
        /// <summary>
        /// Builds up across UpdatePriority calls; of the classes shown, only GraphicsLevel sets it
        /// back to zero, in its ApplyDelta.
        /// </summary>
        protected float _priority = 0f;
        protected int _layerId = -1;

        public abstract DiscretResultEnum Discretize();
        public abstract float ComputeDelta(float fpsDeltaEsperance, float fpsVariance);
        public abstract void ApplyDelta();
        public abstract void Save();
        public abstract void Load();

        /// <summary>
        /// Adds curve(fpsDelta) × (priorityFactor + numSkip / skipFactor). Example: curve value 2,
        /// factor 1, 15 skips, skipFactor 30 gives 2 × 1.5 = 3 added. Repeated skips therefore
        /// raise a waiting property's priority.
        /// </summary>
        public virtual void UpdatePriority(float fpsDeltaEsperance)
        {
            _priority += _priorityCurve.Evaluate(fpsDeltaEsperance) * (_priorityFactor + _numSkip / _skipFactor);
        }

        public virtual float GetPriority()
        {
            return _priority;
        }

        public void Skipped() { _numSkip++; }
        public void ResetSkip() { _numSkip = 0f; }
    }

    /// <summary>
    /// Moves one culling layer's far distance on every camera, keeping one tracked value per
    /// camera.
    /// </summary>
    public class CameraLayerZFarPerformanceProperty : AbstractPerformanceProperty
    {
        private List<float> _currentZFar = new List<float>();
        private List<Camera> _cameras = null;

        private float _lastDelta = 0f;
        private float _threshold = 1f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            // Replaces the field default of 1, so an asset threshold of 0 lets every step through.
            _threshold = parameters.threshold;
            // Cameras are captured once at initialization; a camera created later is never
            // adjusted, and _currentZFar stays index-aligned with _cameras.
            _cameras = new List<Camera>(Camera.allCameras);
            for (int i = 0; i < _cameras.Count; i++)
                _currentZFar.Add(_cameras[i].layerCullDistances[parameters.layer]);
            return this;
        }

        /// <summary>
        /// Grades only the first camera's value; smaller distances map toward PP. Example: limits
        /// 110, 140, 180, 220 and a distance of 150 fail the first two tests and stop at E.
        /// </summary>
        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // With no cameras captured, the grade is E and the limit list is not read.
                if (_currentZFar.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentZFar[0] <= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentZFar[0] <= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentZFar[0] <= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentZFar[0] <= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            // Caps each input at the time of the curve's last key, so larger inputs read the last
            // key's value. Each curve needs at least one key, or the index is -1 and the access
            // throws. Only the upper end is capped.
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            // The variance curve scales the base step: base 20 × variance factor 0.5 gives 10.
            // ApplyDelta uses the cached value, so it acts on the step from the most recent
            // ComputeDelta.
            float rawDelta = currentDelta * variance;
            _lastDelta = rawDelta;
            return rawDelta;
        }

        public override void ApplyDelta()
        {
            // The threshold test uses the absolute value, so negative steps are held to the same
            // threshold as positive ones.
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentZFar.Count; i++)
                {
                    // The array is edited as a copy and assigned back below as a whole, which is
                    // how Unity applies per-layer cull distances to a camera.
                    List<float> layerCullDistance = new List<float>(_cameras[i].layerCullDistances);
                    // Example: 240 + 15 clamps to 250, and 110 − 20 clamps to 100; cameras that
                    // start at different distances can end up at different values.
                    _currentZFar[i] = Mathf.Clamp(_currentZFar[i] + _lastDelta, 100f, 250f);
                    layerCullDistance[_layerId] = _currentZFar[i];

                    _cameras[i].layerCullDistances = layerCullDistance.ToArray();
                }
                _dirty = true;
            }
        }

        /// <summary>
        /// Only the first camera's value is stored, under a key that includes the layer index, so
        /// each layer property keeps its own entry.
        /// </summary>
        public override void Save()
        {
            if (_currentZFar.Count > 0)
                PlayerPrefs.SetFloat("camera_" + _layerId.ToString() + "_zFar", _currentZFar[0]);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("camera_" + _layerId.ToString() + "_zFar"))
            {
                for(int i = 0; i < _cameras.Count; i++)
                {
                    List<float> layerCullDistance = new List<float>(_cameras[i].layerCullDistances);
                    // The loaded value is clamped to the same 100..250 range as ApplyDelta, and the
                    // next ApplyDelta starts from it.
                    layerCullDistance[_layerId] = _currentZFar[i] = Mathf.Clamp(PlayerPrefs.GetFloat("camera_" + _layerId.ToString() + "_zFar"), 100f, 250f);

                    _cameras[i].layerCullDistances = layerCullDistance.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Steps the engine quality level by at most one per applied step and mirrors it into
    /// model.graphicMode.
    /// </summary>
    public class GraphicsLevelPerformanceProperty : AbstractPerformanceProperty
    {
        private int _currentLevel = 0;

        private int _lastDelta = 0;
        private float _threshold = 1f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            _threshold = parameters.threshold;

            // Starts from the model's level rather than the engine's current level.
            _currentLevel = model.graphicMode;
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // Uses >=, so higher levels map toward PP; the int level is compared with float
                // limits.
                if (_currentLevel >= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentLevel >= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentLevel >= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentLevel >= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            // The cast truncates toward zero before the clamp: 0.9 becomes 0, −1.7 becomes −1 and
            // 2.5 becomes 1. The unclamped raw value is still what the method returns.
            _lastDelta = Mathf.Clamp((int)rawDelta, -1, 1);
            return rawDelta;
        }

        public override void ApplyDelta()
        {
            // An int step of −1, 0 or 1 is compared with a float threshold; any threshold above 1
            // blocks every change, and 0 lets a zero step through, which re-applies the same level
            // and marks the property dirty.
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                // The new level is computed from the level applied last.
                int newLevel = Mathf.Clamp(_currentLevel + _lastDelta, 0, 3);
                _currentLevel = newLevel;
                // Keeps the engine and the model on the same clamped level in the range 0 to 3.
                QualitySettings.SetQualityLevel(newLevel);
                _model.graphicMode = newLevel;
                _dirty = true;
            }

            // Runs whether or not a step was applied, so priority restarts from zero after every
            // ApplyDelta call.
            _priority = 0f;
        }

        public override void Save()
        {
            // Saves the model's value, which ApplyDelta and Load keep equal to _currentLevel.
            PlayerPrefs.SetInt("GL_perf_lvl", _model.graphicMode);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("GL_perf_lvl"))
            {
                // The stored int goes to the model and the engine without the 0 to 3 clamp that
                // ApplyDelta uses, and _dirty is not set.
                _model.graphicMode = _currentLevel = PlayerPrefs.GetInt("GL_perf_lvl");
                QualitySettings.SetQualityLevel(_currentLevel);
            }
        }
    }

    /// <summary>
    /// Moves the base map distance of every terrain active at initialization, keeping one tracked
    /// value per terrain.
    /// </summary>
    public class TerrainBaseMapDistPerformanceProperty : AbstractPerformanceProperty
    {
        private List<float> _currentBaseMapDist = new List<float>();
        private List<Terrain> _terrains = new List<Terrain>();

        private float _lastDelta = 0f;
        private float _threshold = 0.025f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            _threshold = parameters.threshold;

            // Records the terrains active at this moment; a terrain activated later is never
            // adjusted.
            for (int i = 0; i < Terrain.activeTerrains.Length; i++)
            {
                _currentBaseMapDist.Add(Terrain.activeTerrains[i].basemapDistance);
                _terrains.Add(Terrain.activeTerrains[i]);
            }
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // Uses >=, so larger distances grade toward PP, judged on the first terrain only.
                if (_currentBaseMapDist.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentBaseMapDist[0] >= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentBaseMapDist[0] >= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentBaseMapDist[0] >= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentBaseMapDist[0] >= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            _lastDelta = rawDelta;
            return rawDelta;
        }

        public override void ApplyDelta()
        {
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentBaseMapDist.Count; i++)
                {
                    // Example: 140 + 25 clamps to 150.
                    _currentBaseMapDist[i] = Mathf.Clamp(_currentBaseMapDist[i] + _lastDelta, 0f, 150f);
                    // Writes the first terrain's value on each pass; after the first pass it
                    // already holds the final value.
                    _model.basemapDistance = _currentBaseMapDist[0];
                    _terrains[i].basemapDistance = _currentBaseMapDist[i];
                }
                _dirty = true;
            }
        }

        public override void Save()
        {
            // A model value of −1 is never saved, so an unset model leaves any earlier stored
            // value in place.
            if (_model.basemapDistance != -1)
                PlayerPrefs.SetFloat("Terrain_perf_baseMapDist", _model.basemapDistance);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("Terrain_perf_baseMapDist"))
            {
                for (int i = 0; i < _terrains.Count; i++)
                    _terrains[i].basemapDistance = _currentBaseMapDist[i] = Mathf.Clamp(PlayerPrefs.GetFloat("Terrain_perf_baseMapDist"), 0f, 150f);
            }
        }
    }

    /// <summary>
    /// Same pattern as the base map property, applied to detail object density in the range 0.1 to
    /// 1.
    /// </summary>
    public class TerrainDetailDensityPerformanceProperty : AbstractPerformanceProperty
    {
        private List<float> _currentDensity = new List<float>();
        private List<Terrain> _terrains = new List<Terrain>();

        private float _lastDelta = 0f;
        private float _threshold = 0.025f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            _threshold = parameters.threshold;

            for (int i = 0; i < Terrain.activeTerrains.Length; i++)
            {
                _currentDensity.Add(Terrain.activeTerrains[i].detailObjectDensity);
                _terrains.Add(Terrain.activeTerrains[i]);
            }
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // Uses >=, so higher density grades toward PP, judged on the first terrain.
                if (_currentDensity.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentDensity[0] >= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentDensity[0] >= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentDensity[0] >= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentDensity[0] >= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            _lastDelta = rawDelta;
            return rawDelta;
        }

        public override void ApplyDelta()
        {
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentDensity.Count; i++)
                {
                    // Example: 0.15 − 0.1 clamps to 0.1, so density never reaches zero through
                    // this path.
                    _currentDensity[i] = Mathf.Clamp(_currentDensity[i] + _lastDelta, 0.1f, 1f);
                    _model.detailDensity = _currentDensity[0];
                    _terrains[i].detailObjectDensity = _currentDensity[i];
                }
                _dirty = true;
            }
        }

        public override void Save()
        {
            // Skipped when the model still holds −1.
            if (_model.detailDensity != -1)
                PlayerPrefs.SetFloat("Terrain_perf_detailObjectDensity", _model.detailDensity);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("Terrain_perf_detailObjectDensity"))
            {
                for (int i = 0; i < _terrains.Count; i++)
                    _terrains[i].detailObjectDensity = _currentDensity[i] = Mathf.Clamp(PlayerPrefs.GetFloat("Terrain_perf_detailObjectDensity"), 0.1f, 1f);
            }
        }
    }

    /// <summary>
    /// Same pattern again, applied to detail object distance in the range 50 to 250.
    /// </summary>
    public class TerrainDetailDistancePerformanceProperty : AbstractPerformanceProperty
    {
        private List<float> _currentDistance = new List<float>();
        private List<Terrain> _terrains = new List<Terrain>();

        private float _lastDelta = 0f;
        private float _threshold = 0.025f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            _threshold = parameters.threshold;

            for (int i = 0; i < Terrain.activeTerrains.Length; i++)
            {
                _currentDistance.Add(Terrain.activeTerrains[i].detailObjectDistance);
                _terrains.Add(Terrain.activeTerrains[i]);
            }
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                if (_currentDistance.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentDistance[0] >= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentDistance[0] >= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentDistance[0] >= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentDistance[0] >= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            _lastDelta = rawDelta;
            return rawDelta;
        }

        public override void ApplyDelta()
        {
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentDistance.Count; i++)
                {
                    // Example: 60 − 25 clamps to 50.
                    _currentDistance[i] = Mathf.Clamp(_currentDistance[i] + _lastDelta, 50f, 250f);
                    _model.detailDistance = _currentDistance[0];
                    _terrains[i].detailObjectDistance = _currentDistance[i];
                }
                _dirty = true;
            }
        }

        public override void Save()
        {
            if (_model.detailDistance != -1)
                PlayerPrefs.SetFloat("Terrain_perf_detailDistance", _model.detailDistance);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("Terrain_perf_detailDistance"))
            {
                for (int i = 0; i < _terrains.Count; i++)
                    _terrains[i].detailObjectDistance = _currentDistance[i] = Mathf.Clamp(PlayerPrefs.GetFloat("Terrain_perf_detailDistance"), 50f, 250f);
            }
        }
    }

    /// <summary>
    /// Moves the heightmap maximum LOD in whole steps of one, between 0 and 1.
    /// </summary>
    public class TerrainMaximumHeightLODPerformanceProperty : AbstractPerformanceProperty
    {
        private List<int> _currentLOD = new List<int>();
        private List<Terrain> _terrains = new List<Terrain>();

        private int _lastDelta = 0;
        private int _threshold = 1;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            // The cast truncates, so 0.5 becomes 0, which lets every step through, including a
            // zero step.
            _threshold = (int)parameters.threshold;

            for (int i = 0; i < Terrain.activeTerrains.Length; i++)
            {
                _currentLOD.Add(Terrain.activeTerrains[i].heightmapMaximumLOD);
                _terrains.Add(Terrain.activeTerrains[i]);
            }
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // Uses <=, so a lower LOD grades toward PP.
                if (_currentLOD.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentLOD[0] <= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentLOD[0] <= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentLOD[0] <= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentLOD[0] <= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }
            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            // Raw steps under 0.8 in size give no change; larger ones round and clamp to ±1.
            // Example: 0.85 gives 1, −0.79 gives 0, and 1.6 rounds to 2 and clamps to 1.
            if (Mathf.Abs(rawDelta) >= 0.8f)
                _lastDelta = Mathf.Clamp((int)Mathf.Round(rawDelta), -1, 1);
            else
                _lastDelta = 0;

            return rawDelta;
        }

        public override void ApplyDelta()
        {
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentLOD.Count; i++)
                {
                    // Clamped to 0 or 1, so a step from 0 to −1 leaves the LOD at 0.
                    _currentLOD[i] = Mathf.Clamp(_currentLOD[i] + _lastDelta, 0, 1);
                    _model.heightmapMaximumLOD = _currentLOD[0];
                    _terrains[i].heightmapMaximumLOD = _currentLOD[i];
                }
                _dirty = true;
            }
            else if (_currentLOD.Count > 0)
            {
                // Even when no step applies, the model is refreshed from the first terrain so that
                // Save stores the current LOD.
                _model.heightmapMaximumLOD = _currentLOD[0];
            }
        }

        public override void Save()
        {
            // Saved as an int under its own key and skipped while the model holds −1.
            if (_model.heightmapMaximumLOD != -1)
                PlayerPrefs.SetInt("Terrain_perf_heightmapLOD", _model.heightmapMaximumLOD);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("Terrain_perf_heightmapLOD"))
            {
                for (int i = 0; i < _terrains.Count; i++)
                    _terrains[i].heightmapMaximumLOD = _currentLOD[i] = Mathf.Clamp(PlayerPrefs.GetInt("Terrain_perf_heightmapLOD"), 0, 1);
            }
        }
    }

    /// <summary>
    /// Moves the terrain heightmap pixel error between 8 and 64 for every terrain active at
    /// initialization.
    /// </summary>
    public class TerrainPixelErrorPerformanceProperty : AbstractPerformanceProperty
    {
        private List<float> _currentPixelError = new List<float>();
        private List<Terrain> _terrains = new List<Terrain>();

        private float _lastDelta = 0f;
        private float _threshold = 0.025f;

        public override AbstractPerformanceProperty Initialize(PerformancePropertyParameters parameters, Model.PerformanceModel model)
        {
            base.Initialize(parameters, model);
            _threshold = parameters.threshold;

            for (int i = 0; i < Terrain.activeTerrains.Length; i++)
            {
                _currentPixelError.Add(Terrain.activeTerrains[i].heightmapPixelError);
                _terrains.Add(Terrain.activeTerrains[i]);
            }
            return this;
        }

        public override DiscretResultEnum Discretize()
        {
            if (_dirty)
            {
                // Uses <=, so a smaller pixel error grades toward PP, judged on the first terrain.
                if (_currentPixelError.Count == 0) _currentDiscretResult = DiscretResultEnum.E;
                else if (_currentPixelError[0] <= _discretLimits[0]) _currentDiscretResult = DiscretResultEnum.PP;
				else if (_currentPixelError[0] <= _discretLimits[1]) _currentDiscretResult = DiscretResultEnum.P;
				else if (_currentPixelError[0] <= _discretLimits[2]) _currentDiscretResult = DiscretResultEnum.E;
				else if (_currentPixelError[0] <= _discretLimits[3]) _currentDiscretResult = DiscretResultEnum.M;
				else _currentDiscretResult = DiscretResultEnum.MM;
                _dirty = false;
            }

            return _currentDiscretResult;
        }

        public override float ComputeDelta(float fpsDeltaEsperance, float fpsVariance)
        {
            fpsDeltaEsperance = Mathf.Min(fpsDeltaEsperance, _deltaEsperanceCurve.keys[_deltaEsperanceCurve.keys.Length - 1].time);
            fpsVariance = Mathf.Min(fpsVariance, _varianceCurve.keys[_varianceCurve.keys.Length - 1].time);

            float currentDelta = _deltaEsperanceCurve.Evaluate(fpsDeltaEsperance);
            float variance = _varianceCurve.Evaluate(fpsVariance);
            float rawDelta = currentDelta * variance;
            _lastDelta = rawDelta;

            return rawDelta;
        }

        public override void ApplyDelta()
        {
            if (Mathf.Abs(_lastDelta) >= _threshold)
            {
                for (int i = 0; i < _currentPixelError.Count; i++)
                {
                    // Example: 10 − 5 clamps to 8, and 60 + 10 clamps to 64.
                    _currentPixelError[i] = Mathf.Clamp(_currentPixelError[i] + _lastDelta, 8f, 64f);
                    _model.pixelError = _currentPixelError[0];
                    _terrains[i].heightmapPixelError = _currentPixelError[i];
                }
                _dirty = true;
            }
        }

        public override void Save()
        {
            // Skipped while the model value is −1.
            if (_model.pixelError != -1)
                PlayerPrefs.SetFloat("Terrain_perf_pixelError", _model.pixelError);
        }

        public override void Load()
        {
            if (PlayerPrefs.HasKey("Terrain_perf_pixelError"))
            {
                for (int i = 0; i < _terrains.Count; i++)
                    _terrains[i].heightmapPixelError = _currentPixelError[i] = Mathf.Clamp(PlayerPrefs.GetFloat("Terrain_perf_pixelError"), 8f, 64f);
            }
        }
    }
    #endregion

}
