/*
 * Checks single rules of the performance properties on a scene: how priority gates a change, how
 * Discretize rates a setting in either comparison order, how quality level and LOD steps round,
 * the threshold, and when the resolution may drop. Most tests build parameters whose curves give
 * one fixed value. They run one ComputeDelta and ApplyDelta on a property bound to a fresh model,
 * then read the scene. The first and last tests run a whole context over simulated time instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZalriRo.Model;
using ZalriRo.Type;

namespace ZalriRo.Tests
{
    public class RuleTests : SceneTest
    {
        /// <summary>
        /// Keys as time, value pairs.
        /// </summary>
        static AnimationCurve Curve(params float[] pairs)
        {
            // pairs.Length / 2 truncates, so an odd trailing number is dropped.
            Keyframe[] keys = new Keyframe[pairs.Length / 2];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = new Keyframe(pairs[2 * i], pairs[2 * i + 1]);
            return new AnimationCurve(keys);
        }

        /// <summary>
        /// Every step is the given value; threshold 0 lets even a zero step apply.
        /// </summary>
        static PerformancePropertyParameters Constant(float step, params float[] limits)
        {
            // A curve with a single key gives that key's value at every time, so each curve here
            // is constant.
            return new PerformancePropertyParameters
            {
                deltaEsperanceCurve = Curve(0, step),
                varianceCurve = Curve(0, 1),
                priorityCurve = Curve(0, 0),
                discretization = new List<float>(limits),
                layer = Layer,
            };
        }

        /// <summary>
        /// Binds the property to the parameters and a new model, then runs one step and writes it
        /// to the scene. It returns the property so a test can call Discretize on it.
        /// </summary>
        static AbstractPerformanceProperty Applied(AbstractPerformanceProperty property, PerformancePropertyParameters parameters)
        {
            property.Initialize(parameters, new PerformanceModel());
            property.ComputeDelta(0f, 0f);
            property.ApplyDelta();
            return property;
        }

        [Fact]
        public void OnlyPropertiesAtPriorityPointEightChangeAndSkipsWeighTheirPriority()
        {
            PerformanceParameterLibrary library = new PerformanceParameterLibrary();
            // Every other named property is switched off, so detail density is the one under test.
            foreach (PerformancePropertyParameters parameters in new[] { library.qualitySettings, library.distanceDensity, library.baseMapDistance, library.maximumLOD, library.pixelError })
                parameters.activate = false;
            // 0.395 a tick: 0.79 after two without the skip, 0.8032 with one skip of skipFactor 30.
            library.detailDensity = Constant(-0.2f);
            library.detailDensity.priorityCurve = Curve(0, 0.395f);
            StartContext(library);

            RunUntil(20f, 0.7f);
            // At 0.7 s density is still 1, because the priority has not yet reached 0.8.
            Assert.Equal(1f, terrains[0].detailObjectDensity);
            RunUntil(20f, 1.2f);
            // By 1.2 s one step of -0.2 has applied, giving 0.8.
            Assert.Equal(0.8f, terrains[0].detailObjectDensity, 4);
        }

        [Fact]
        public void DiscretizeRatesAfterAChangeInEachComparisonOrder()
        {
            // Higher density rates higher, limits descending; lower pixel error and cull distance
            // rate higher, limits ascending.
            float[] densities = { 0.2f, 0.4f, 0.6f, 0.8f, 1f };
            float[] pixelErrors = { 64f, 40f, 20f, 10f, 8f };
            // Each rating pairs a density with a pixel error in the matching band. Density 0.2,
            // below 0.3, rates 0, and 1.0, above 0.9, rates 4. Pixel error 64, above 48, rates 0,
            // and 8, equal to the first limit, still rates 4.
            for (int rating = 0; rating < 5; rating++)
            {
                terrains[0].detailObjectDensity = densities[rating];
                terrains[0].heightmapPixelError = pixelErrors[rating];
                // A zero step with threshold 0 still counts as a change, which Discretize needs
                // before it rates anything other than E.
                Assert.Equal((DiscretResultEnum)rating, Applied(new TerrainDetailDensityPerformanceProperty(), Constant(0f, 0.9f, 0.7f, 0.5f, 0.3f)).Discretize());
                Assert.Equal((DiscretResultEnum)rating, Applied(new TerrainPixelErrorPerformanceProperty(), Constant(0f, 8, 16, 32, 48)).Discretize());
            }
            Program.SetCullDistance(camera, Layer, 120f);
            // 120 lies between the first two ascending limits, 110 and 130.
            Assert.Equal(DiscretResultEnum.P, Applied(new CameraLayerZFarPerformanceProperty(), Constant(0f, 110, 130, 160, 200)).Discretize());
            QualitySettings.SetQualityLevel(1);
            // Quality level 1 is the third of the descending limits 3, 2, 1, 0.
            Assert.Equal(DiscretResultEnum.E, Applied(new GraphicsLevelPerformanceProperty(), Constant(0f, 3, 2, 1, 0)).Discretize());

            // Until a change the rating stays E; with no terrain it is E.
            AbstractPerformanceProperty unchanged = new TerrainDetailDensityPerformanceProperty().Initialize(Constant(0f, 0.9f, 0.7f, 0.5f, 0.3f), new PerformanceModel());
            Assert.Equal(DiscretResultEnum.E, unchanged.Discretize());
            foreach (Terrain terrain in terrains)
                Object.DestroyImmediate(terrain);
            Assert.Equal(DiscretResultEnum.E, Applied(new TerrainDetailDensityPerformanceProperty(), Constant(0f, 0.9f, 0.7f, 0.5f, 0.3f)).Discretize());
        }

        [Fact]
        public void QualityAndLodStepsRoundToOneLevel()
        {
            // Quality truncates toward zero, LOD rounds and drops steps under 0.8.
            foreach ((float step, int level) in new[] { (1.7f, 2), (3.2f, 2), (-0.9f, 1), (-1.6f, 0) })
            {
                QualitySettings.SetQualityLevel(1);
                Applied(new GraphicsLevelPerformanceProperty(), Constant(step));
                Assert.Equal(level, QualitySettings.GetQualityLevel());
            }
            // Starting at LOD 0: a step of 0.85 rounds to 1, 0.7 is dropped, and 1.6 still moves
            // only one level.
            foreach ((float step, int lod) in new[] { (0.85f, 1), (0.7f, 0), (1.6f, 1) })
            {
                terrains[0].heightmapMaximumLOD = 0;
                PerformancePropertyParameters parameters = Constant(step);
                parameters.threshold = 1f;
                Applied(new TerrainMaximumHeightLODPerformanceProperty(), parameters);
                Assert.Equal(lod, terrains[0].heightmapMaximumLOD);
            }
        }

        [Fact]
        public void StepsUnderTheThresholdAreNotApplied()
        {
            // -0.02 is under the threshold of 0.025, so density stays 1.
            PerformancePropertyParameters parameters = Constant(-0.02f);
            parameters.threshold = 0.025f;
            Applied(new TerrainDetailDensityPerformanceProperty(), parameters);
            Assert.Equal(1f, terrains[0].detailObjectDensity);

            // -0.03 passes the threshold, and density goes from 1 to 0.97.
            parameters = Constant(-0.03f);
            parameters.threshold = 0.025f;
            Applied(new TerrainDetailDensityPerformanceProperty(), parameters);
            Assert.Equal(0.97f, terrains[0].detailObjectDensity, 4);
        }

        [Theory]
        [InlineData(25f, false)]
        [InlineData(15f, true)]
        public void ResolutionStaysAtOrAboveTwentyOneFpsOrWhenSettingsRateAboveM(float fps, bool ratedHigh)
        {
            PerformanceParameterLibrary library = Program.Library();
            // The -1 lists go to properties that rate higher when larger, and the 1000 lists to
            // those that rate higher when smaller, so any value passes every limit.
            if (ratedHigh)
            {
                // Every setting rates PP however cheap it gets.
                foreach (PerformancePropertyParameters parameters in new[] { library.qualitySettings, library.detailDensity, library.distanceDensity, library.baseMapDistance })
                    parameters.discretization = new List<float> { -1, -1, -1, -1 };
                foreach (PerformancePropertyParameters parameters in new[] { library.maximumLOD, library.pixelError, library.cameraZFarLayer[0] })
                    parameters.discretization = new List<float> { 1000, 1000, 1000, 1000 };
            }
            PerformanceModel model = StartContext(library);

            RunUntil(fps, 72f);

            // At 25 fps the frame rate holds the resolution, and at 15 fps the top ratings do. The
            // score is 4 with every setting rated top and 0 in the 25 fps case.
            Assert.Equal(0, PerformanceModel.resolutionIndex);
            Assert.Equal(1920, Screen.currentResolution.width);
            Assert.Equal(ratedHigh ? 4f : 0f, model.globalPerformanceScore);
        }
    }
}
