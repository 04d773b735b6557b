/*
 * Runs the whole performance package through a context on a simulated scene and checks what it
 * does over time. It covers model binding and the resolution list, the published mean and
 * variance, and the direction each setting moves at low and high frame rates. It also covers the
 * timing of the measuring windows, saving and loading through PlayerPrefs, and how pause, resume,
 * reset and destroy pass through. Each test starts a context with a parameter library, then drives
 * frames at a fixed rate up to an absolute clock time with RunUntil, and reads the scene objects,
 * static settings and model afterwards. The quality level and the clock are static and carry over
 * between runs inside a test, so tests that start a second run set them again first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ownion;
using Ownion.Type;
using Xunit;
using ZalriRo.Mediator;
using ZalriRo.Model;
using ZalriRo.Type;

namespace ZalriRo.Tests
{
    public class JobTests : SceneTest
    {
        [Fact]
        public void StartBindsTheModelAndStartsTheService()
        {
            PerformanceModel model = StartContext(Program.Library());

            Assert.Equal(ModelState.READY_TO_USE, model.state);
            Assert.Equal(terrains, model.terrains);
            // The list scales 1920x1080 down, and 0.9 of it is 1728x972.
            Assert.Equal(1920, PerformanceModel.resolutions[0].width);
            Assert.Equal(1080, PerformanceModel.resolutions[0].height);
            Assert.Equal(1728, PerformanceModel.resolutions[1].width);
            Assert.Equal(972, PerformanceModel.resolutions[1].height);
            // 0.8 and 0.7 give exact sizes, and 0.7 is the last entry.
            Assert.Equal(4, PerformanceModel.resolutions.Count);
            // 1536 is 1920 × 0.8 and 756 is 1080 × 0.7.
            Assert.Equal(1536, PerformanceModel.resolutions[2].width);
            Assert.Equal(756, PerformanceModel.resolutions[3].height);
        }

        [Fact]
        public void MeasuringPublishesMeanAndVarianceWithoutTuningWhenThereIsNoLibrary()
        {
            // A null library leaves measuring running but gives it no property to tune.
            PerformanceModel model = StartContext(null);
            int published = 0;
            model.statisticDataChanged.Bind(a => published++);

            // One half-second sample of 20 fps beside nine seeds of 30.
            RunUntil(20f, 0.5f);

            // The mean is (9 × 30 + 20) / 10 = 29. The variance averages the squared distances
            // from 29: (9 × 1 + 81) / 10 = 9.
            Assert.Equal(1, published);
            Assert.Equal(29f, model.esperance, 2);
            Assert.Equal(9f, model.variance, 2);
            // By 19 s the mean 20 and variance 0 show that every sample counted is 20 and the
            // seeds of 30 no longer count.
            RunUntil(20f, 19f);
            Assert.Equal(20f, model.esperance, 2);
            Assert.Equal(0f, model.variance, 2);
            // Density and quality level keep their starting values because nothing is tuned.
            Assert.Equal(1f, terrains[0].detailObjectDensity);
            Assert.Equal(3, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void DebugPanelShowsTheFiguresAndStaysEmptyWithoutModel()
        {
            StartContext(Program.Library());
            PerformanceDebugMediator mediator = new PerformanceDebugMediator { t = new Text() };
            context.RegisterMediator(mediator);
            // Before any sample the panel text is empty.
            Assert.Equal("", mediator.t.text);

            RunUntil(20f, 0.5f);

            // The panel shows the same first sample, 29 and 9, beside the screen size and
            // TextureLevel=3.
            Assert.Contains("FPS Esperance : 29", mediator.t.text);
            Assert.Contains("FPS Variace : 9", mediator.t.text);
            Assert.Contains("Screen : 1920x1080", mediator.t.text);
            Assert.Contains("TextureLevel=3", mediator.t.text);

            PerformanceDebugMediator unbound = new PerformanceDebugMediator { t = new Text { text = "unbound" } };
            // A context with no bound model leaves a registered panel's text as it was.
            new MainContext().RegisterMediator(unbound);
            Assert.Equal("unbound", unbound.t.text);
        }

        [Fact]
        public void QualityLevelGoesDownAtLowFpsAndUpWithHeadroomWithinZeroToThree()
        {
            PerformanceModel model = StartContext(Program.Library());
            // At a steady 15 fps the quality level steps down from 3 to 0, the last entry of 3, 2,
            // 1, 0.
            RunUntil(15f, 20f);
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0, model.graphicMode);

            // The quality level and the clock are static, so the second run sets both before it
            // starts.
            context.Destroy();
            NewScene();
            QualitySettings.SetQualityLevel(1);
            Time.realtimeSinceStartup = 0f;
            StartContext(Program.Library());
            // At 60 fps the level climbs from 1 to the top level, 3.
            RunUntil(60f, 20f);
            Assert.Equal(3, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void TerrainSettingsMoveToTheCheaperSideOnEveryTerrain()
        {
            PerformanceModel model = StartContext(Program.Library());
            // Each expected value is at or past the last entry of its discretization list in
            // Program.Library (0.3, 75, 30, 1, 48), so those lists do not stop the steps.
            RunUntil(15f, 20f);

            foreach (Terrain terrain in terrains)
            {
                Assert.Equal(0.1f, terrain.detailObjectDensity);
                Assert.Equal(50f, terrain.detailObjectDistance);
                Assert.Equal(0f, terrain.basemapDistance);
                Assert.Equal(1, terrain.heightmapMaximumLOD);
                Assert.Equal(64f, terrain.heightmapPixelError);
            }
            // The model's figures match the values found on the terrains.
            Assert.Equal(0.1f, model.detailDensity);
            Assert.Equal(64f, model.pixelError);
        }

        [Fact]
        public void CameraCullDistanceMovesOnEveryCameraWithinItsRangeAndThreshold()
        {
            // The second camera starts above the first camera's 200 on Layer, and the first camera
            // also gets a distance on the gated layer.
            Camera second = new Camera();
            Program.SetCullDistance(second, Layer, 240f);
            Program.SetCullDistance(camera, Layer + 1, 200f);
            PerformanceParameterLibrary library = Program.Library();
            // A second layer whose steps never reach its threshold.
            PerformancePropertyParameters gated = Program.Parameters(20f, 50f, 110, 130, 160, 200);
            gated.layer = Layer + 1;
            library.cameraZFarLayer.Add(gated);
            StartContext(library);

            // With headroom at 60 fps the second camera rises from 240 to 250 within 6 s, past the
            // last limit of 200.
            RunUntil(60f, 6f);
            Assert.Equal(250f, second.layerCullDistances[Layer]);
            RunUntil(15f, 20f);

            // At 15 fps both cameras fall to 100, below the first limit of 110. The gated layer
            // keeps 200, because the largest step is 20, the curve's end value, and it never
            // reaches the threshold of 50.
            Assert.Equal(100f, camera.layerCullDistances[Layer]);
            Assert.Equal(100f, second.layerCullDistances[Layer]);
            Assert.Equal(200f, camera.layerCullDistances[Layer + 1]);
        }

        [Fact]
        public void FirstWindowEndsAfterTwentySecondsAndTheTimerStartsTheNextOfTen()
        {
            PerformanceModel model = StartContext(Program.Library());
            int published = 0;
            model.statisticDataChanged.Bind(a => published++);

            // At 19.9 s the first window has not ended, so nothing is saved yet.
            RunUntil(15f, 19.9f);
            Assert.False(PlayerPrefs.HasKey("Terrain_perf_detailObjectDensity"));
            RunUntil(15f, 21f);
            // The end of the window saves the density under its own key, at 0.1.
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("Terrain_perf_detailObjectDensity"));
            int firstWindow = published;
            // Forty publishes are one every half second over the twenty-second window.
            Assert.Equal(40, firstWindow);

            // Nothing is published from 21 s up to 59.9 s.
            RunUntil(15f, 59.9f);
            Assert.Equal(firstWindow, published);
            RunUntil(15f, 72f);
            // The second window, from 60 s, adds 20 publishes: ten seconds at one every half
            // second.
            Assert.Equal(firstWindow + 20, published);
            RunUntil(15f, 119.9f);
            // After it, nothing more is published before 119.9 s.
            Assert.Equal(firstWindow + 20, published);
        }

        [Fact]
        public void SteadyLowRateLowersTheResolutionOneStepAtATimeToTheLastEntry()
        {
            PerformanceModel model = StartContext(Program.Library());
            PerformanceDebugMediator mediator = new PerformanceDebugMediator { t = new Text() };
            context.RegisterMediator(mediator);
            // With four resolutions, last is 3.
            int last = PerformanceModel.resolutions.Count - 1;

            // For the first 60 s the resolution index stays 0.
            RunUntil(15f, 60f);
            Assert.Equal(0, PerformanceModel.resolutionIndex);
            List<int> steps = new List<int>();
            // Half-second slices from 60 s to 75 s record how far the index moves in each.
            while (Time.realtimeSinceStartup < 75f)
            {
                int before = PerformanceModel.resolutionIndex;
                RunUntil(15f, Time.realtimeSinceStartup + 0.5f);
                steps.Add(PerformanceModel.resolutionIndex - before);
            }

            // Exactly last slices move by one and none by more, so the index walks 0, 1, 2, 3 one
            // step at a time and ends on the last entry, whose size the screen then takes.
            Assert.Equal(last, steps.FindAll(step => step == 1).Count);
            Assert.All(steps, step => Assert.InRange(step, 0, 1));
            Assert.Equal(PerformanceModel.resolutions[last].width, Screen.currentResolution.width);
            Assert.Equal(PerformanceModel.resolutions[last].height, Screen.currentResolution.height);
            Assert.InRange(model.globalPerformanceScore, 0.1f, 1f);
            // The panel prints the same score the model holds.
            Assert.Contains("GlobalPerformance=" + model.globalPerformanceScore, mediator.t.text);
        }

        [Fact]
        public void ValuesSavedAtWindowEndAndAtStopAreLoadedByTheNextStart()
        {
            StartContext(Program.Library());
            // 21 s is past the end of the first window, so the cheap values are saved.
            RunUntil(15f, 21f);
            context.Destroy();

            // A new run on the starting scene picks up the saved cheap values and steps from them.
            NewScene();
            QualitySettings.SetQualityLevel(3);
            Time.realtimeSinceStartup = 0f;
            StartContext(Program.Library());
            // Start loads the saved values: quality 0 instead of the 3 just set, density 0.1 on
            // the second terrain as well, and a cull distance of 100.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0.1f, terrains[1].detailObjectDensity);
            Assert.Equal(100f, camera.layerCullDistances[Layer]);
            // Five seconds at 60 fps move both settings up from the loaded values, but not back to
            // the starting 1 and 200.
            RunUntil(60f, 5f);
            float density = terrains[0].detailObjectDensity;
            float distance = camera.layerCullDistances[Layer];
            Assert.InRange(density, 0.11f, 0.99f);
            Assert.InRange(distance, 101f, 199f);
            // Stop saves the values in mid-window, and the third run must load exactly these.
            context.Stop();
            context.Destroy();

            NewScene();
            Time.realtimeSinceStartup = 0f;
            StartContext(Program.Library());
            Assert.Equal(density, terrains[0].detailObjectDensity);
            Assert.Equal(distance, camera.layerCullDistances[Layer]);
        }

        [Fact]
        public void PauseResumeAndDestroyReachTheTimersAndResetDropsThePanel()
        {
            PerformanceModel model = StartContext(Program.Library());
            PerformanceDebugMediator mediator = new PerformanceDebugMediator { t = new Text() };
            context.RegisterMediator(mediator);
            int published = 0;
            model.statisticDataChanged.Bind(a => published++);

            // While the context is paused, 5 s at 15 fps publish nothing.
            context.Pause();
            RunUntil(15f, 5f);
            Assert.Equal(0, published);
            context.Resume();
            // The single publish by 5.6 s fits Timer.Resume taking the clock afresh: the
            // half-second count restarts at 5 s and ticks at 5.5 s.
            RunUntil(15f, 5.6f);
            Assert.Equal(1, published);

            // After Reset the panel stops updating, so its text at 7 s is what it was.
            model.Reset();
            string shown = mediator.t.text;
            RunUntil(15f, 7f);
            Assert.Equal(shown, mediator.t.text);

            // After Destroy, further frames leave the model's mean unchanged.
            context.Destroy();
            float esperance = model.esperance;
            RunUntil(60f, 10f);
            Assert.Equal(esperance, model.esperance);
        }
    }
}
