using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Ownion;
using Xunit;
using ZalriRo.Context;
using ZalriRo.Model;
using ZalriRo.Service;
using ZalriRo.Type;

// The stand-ins, the model's statics and the service's window length are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriRo.Tests
{
    /// <summary>
    /// Resets the shared state and builds a scene of two terrains and one camera, as the example
    /// does; the context a test starts is destroyed after it.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const int Layer = Program.Layer;
        protected Terrain[] terrains;
        protected Camera camera;
        protected MainContext context;
        List<MainContext> _contexts = new List<MainContext>();

        protected SceneTest()
        {
            PlayerPrefs.DeleteAll();
            Time.realtimeSinceStartup = 0f;
            QualitySettings.SetQualityLevel(3);
            Screen.SetResolution(1920, 1080, true);
            PerformanceModel.resolutionInitialized = false;
            PerformanceModel.resolutions.Clear();
            PerformanceModel.resolutionIndex = 0;
            typeof(PerformanceService).GetField("_performanceComputationDuration", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 20f);
            NewScene();
        }

        protected void NewScene()
        {
            foreach (UnityEngine.Object obj in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>())
                UnityEngine.Object.DestroyImmediate(obj);
            terrains = Program.CreateScene(out camera);
        }

        protected PerformanceModel StartContext(PerformanceParameterLibrary library)
        {
            context = new MainContext();
            _contexts.Add(context);
            context.AddExtension(new PerfExtension(library));
            context.Start();
            return context.GetModel<PerformanceModel>();
        }

        /// <summary>
        /// Frames at a steady rate until the clock reaches the given time, moving it before each.
        /// </summary>
        protected void RunUntil(float fps, float until)
        {
            double time = Time.realtimeSinceStartup;
            for (int frame = 1; time + frame / (double)fps <= until + 1e-4; frame++)
            {
                Time.realtimeSinceStartup = (float)(time + frame / (double)fps);
                context.Update();
            }
        }

        public void Dispose()
        {
            foreach (MainContext started in _contexts)
                started.Destroy();
        }
    }
}
