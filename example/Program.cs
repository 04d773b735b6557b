// Plays the part of Unity and the game: builds a scene, gives the context the extension and a
// debug panel, and runs frames at a steady simulated rate. Usage: dotnet run -- FPS SECONDS
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ownion;
using ZalriRo.Context;
using ZalriRo.Mediator;
using ZalriRo.Type;

public static class Program
{
    public const int Layer = 8;

    /// <summary>
    /// The input of the step is 30 - fps: positive when too slow, so a positive step value lowers
    /// the setting when too slow and raises it with headroom. The priority reaches 0.8 within a
    /// few ticks away from 30 fps.
    /// </summary>
    public static PerformancePropertyParameters Parameters(float step, float threshold, params float[] limits)
    {
        return new PerformancePropertyParameters
        {
            deltaEsperanceCurve = new AnimationCurve(new Keyframe(-30, step), new Keyframe(0, 0), new Keyframe(30, -step)),
            varianceCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 0.2f)),
            priorityCurve = new AnimationCurve(new Keyframe(-30, 0.4f), new Keyframe(-2, 0), new Keyframe(2, 0), new Keyframe(30, 0.4f)),
            discretization = new List<float>(limits),
            threshold = threshold,
        };
    }

    public static PerformanceParameterLibrary Library()
    {
        PerformanceParameterLibrary library = new PerformanceParameterLibrary
        {
            // The quality level and the distances rate higher when larger, LOD and pixel error
            // when smaller, as each property's Discretize compares.
            qualitySettings = Parameters(2f, 1f, 3, 2, 1, 0),
            detailDensity = Parameters(0.1f, 0.025f, 0.9f, 0.7f, 0.5f, 0.3f),
            distanceDensity = Parameters(20f, 1f, 200, 150, 100, 75),
            baseMapDistance = Parameters(20f, 1f, 120, 90, 60, 30),
            maximumLOD = Parameters(-2f, 1f, -1, -1, 0, 1),
            pixelError = Parameters(-8f, 1f, 8, 16, 32, 48),
        };
        PerformancePropertyParameters cameraParameters = Parameters(20f, 1f, 110, 130, 160, 200);
        cameraParameters.layer = Layer;
        library.cameraZFarLayer.Add(cameraParameters);
        return library;
    }

    /// <summary>
    /// Two terrains and one camera, each value inside the range its property clamps to.
    /// </summary>
    public static Terrain[] CreateScene(out Camera camera)
    {
        Terrain[] terrains = { new Terrain(), new Terrain() };
        foreach (Terrain terrain in terrains)
        {
            terrain.detailObjectDensity = 1f;
            terrain.detailObjectDistance = 200f;
            terrain.basemapDistance = 120f;
            terrain.heightmapMaximumLOD = 0;
            terrain.heightmapPixelError = 8f;
        }
        camera = new Camera();
        SetCullDistance(camera, Layer, 200f);
        return terrains;
    }

    /// <summary>
    /// layerCullDistances hands out a copy, so the edited array is assigned back.
    /// </summary>
    public static void SetCullDistance(Camera camera, int layer, float distance)
    {
        float[] distances = camera.layerCullDistances;
        distances[layer] = distance;
        camera.layerCullDistances = distances;
    }

    static void Main(string[] args)
    {
        float fps = args.Length > 0 ? float.Parse(args[0]) : 15f;
        float seconds = args.Length > 1 ? float.Parse(args[1]) : 130f;

        Screen.SetResolution(1920, 1080, true);
        QualitySettings.SetQualityLevel(3);
        Camera camera;
        Terrain[] terrains = CreateScene(out camera);

        MainContext context = new MainContext();
        context.AddExtension(new PerfExtension(Library()));
        context.Start();
        PerformanceDebugMediator mediator = new PerformanceDebugMediator { t = new Text() };
        context.RegisterMediator(mediator);

        int frames = (int)(fps * seconds);
        for (int frame = 1; frame <= frames; frame++)
        {
            Time.realtimeSinceStartup = frame / fps;
            context.Update();
        }

        Console.WriteLine(mediator.t.text);
        Console.WriteLine("Resolution: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
        Console.WriteLine("Quality level: " + QualitySettings.GetQualityLevel());
        for (int i = 0; i < terrains.Length; i++)
            Console.WriteLine("Terrain " + i + ": density=" + terrains[i].detailObjectDensity + " detailDistance=" + terrains[i].detailObjectDistance
                + " basemapDistance=" + terrains[i].basemapDistance + " maxLOD=" + terrains[i].heightmapMaximumLOD + " pixelError=" + terrains[i].heightmapPixelError);
        Console.WriteLine("Camera cull distance, layer " + Layer + ": " + camera.layerCullDistances[Layer]);
        context.Stop();
    }
}
