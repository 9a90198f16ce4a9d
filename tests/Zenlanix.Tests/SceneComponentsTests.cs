/*
 * Tests for the range scene's pieces: the screen-impact culling box, the version label, the course
 * material, the update loop's fixed-step ticking, a logged parse line and the bundled PDF. Each
 * test gets a freshly loaded scene from RangeScene.Load and drives it frame by frame through
 * EngineLoop. Two tests also read private fields of the flight simulation through the Field
 * helper. Tests that change global state, such as the room config, the console writer or logging,
 * restore it in a finally block so later tests start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FSS;
using Range;
using TMPro;
using UnityEngine;
using Xunit;
using Zenlanix.EventSystem;
using Zenlanix.Flight;
using Zenlanix.SDK;
using Zenlanix.Tools;
using Logger = Zenlanix.Tools.Logger;
using Object = UnityEngine.Object;

namespace Zenlanix.Tests
{
    /// <summary>The scene's culling box, version label, course mesh, update loop, parser check and bundled PDF.</summary>
    public class SceneComponentsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with its own freshly
        /// loaded scene.
        /// </summary>
        private readonly RangeScene _scene = RangeScene.Load();

        /// <summary>
        /// Looks the field up on the base type of the target's runtime type, so it only finds
        /// private instance fields declared one level up; a wrong name makes GetField return null
        /// and the call throws.
        /// </summary>
        private static T Field<T>(object target, string name) =>
            (T)target.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        [Fact]
        public void CullingBoxIsDeclaredSizedByTheRoomAndReleasesDisplay2sTracerOnceTheBallLeavesIt()
        {
            // One frame lets the scene start before the facade and its collider are looked up.
            EngineLoop.RunFrame();
            var facade = Object.FindObjectOfType<ScreenImpactDisplayFacade>();
            var box = facade.GetComponent<BoxCollider>();
            Assert.Same(box, Field<BoxCollider>(_scene.Flight, "_display2ScreenImpactBoxCollider"));
            // Default room: 4.27 x 2.59 m screen, device 3.05 m back; each side at least 3, then doubled.
            Assert.Equal(new Vector3(8.5344f, 6f, 6.096f), box.size);

            var device = new Device("GCQuad Range", "GCQ-0001", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb);
            FSS.SDK.PlugIn(device);
            var sdk = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            // Connects the first device the search returns, which is the one plugged in just
            // above.
            sdk.ConnectDevice(new SDKDataModel.FSSDeviceInfo(sdk.SearchForDevices().GetAwaiter().GetResult()[0])).GetAwaiter().GetResult();
            EngineLoop.RunFrames(2);
            device.ReportLaunch(150f, 12f, 1f);
            EngineLoop.RunFrames(2);
            device.ReportSpin(3000f, 200f);
            var display2 = Field<LineRenderingComponent>(_scene.Flight, "_lineRenderingComponentDisplay2").GetLineRenderer();
            var counts = new List<int>();
            // While the tracer is culled, each frame records display 2's point count; the
            // assertion needs the ball to leave the box within the 60-frame limit.
            Assert.True(EngineLoop.RunUntil(() => { if (facade.IsTracerCulled()) counts.Add(display2.positionCount); return !facade.IsTracerCulled(); }, 60));
            FSS.SDK.UnplugAll();
            // Every frame spent inside the box must have drawn nothing on display 2.
            Assert.All(counts, c => Assert.Equal(0, c));
            EngineLoop.RunFrames(3);
            // Three frames after the ball leaves, the display 2 tracer has started drawing again.
            Assert.True(display2.positionCount > 2);
        }

        [Fact]
        public void RoomConfigUpdateResizesTheCullingBox()
        {
            EngineLoop.RunFrame();
            // Width 1 is raised to the minimum 3 and doubled to 6, height 5 is already above 3 and
            // doubles to 10, and depth keeps the default 3.048 m doubled to 6.096.
            ScreenAPI.SetRoomConfigCurrent(new ScreenAPI.RoomConfig { ScreenWidth_m = 1, ScreenHeight_m = 5 });
            try
            {
                // The resize is checked after raising this event and running a frame, not straight
                // after setting the config.
                EventManager.Instance.GetEvent<OnRoomConfigUpdatedEvent>().Invoke();
                EngineLoop.RunFrame();
                Assert.Equal(new Vector3(6f, 10f, 6.096f), Object.FindObjectOfType<ScreenImpactDisplayFacade>().GetComponent<BoxCollider>().size);
            }
            finally { ScreenAPI.SetRoomConfigCurrent(null); }
        }

        [Fact]
        public void VersionLabelCourseMaterialAndParseTestComeUpWithTheScene()
        {
            Assert.Equal("v1.0.0", Object.FindObjectOfType<VersionComponent>().GetComponent<TMP_Text>().text);

            var course = Object.FindObjectOfType<CourseMeshData>();
            // UpdateMaterial copies the course's satellite vector and image into the shared
            // material and sets the blend amount to 0.8.
            course.UpdateMaterial();
            var material = course.GetComponent<Renderer>().sharedMaterial;
            Assert.Equal(course.ShaderSatVector, material.GetVector("_SatelliteMinMaxWorldXZ"));
            Assert.Same(course.SatImage, material.GetTexture("_SatelliteImage"));
            Assert.Equal(0.8f, material.GetFloat("_SatelliteAmount"));

            var output = new StringWriter();
            var console = Console.Out;
            // Logger output is captured through Console.Out, so the writer is swapped in before
            // logging is turned on.
            Console.SetOut(output);
            Logger.EnableAllLogging(true);
            try { EngineLoop.RunFrame(); }
            finally { Logger.EnableAllLogging(false, false); Console.SetOut(console); }
            Assert.Contains("parse: T = 851004, SN = 123123", output.ToString());
        }

        private class Tickable : ITickable
        {
            /// <summary>
            /// Tick calls this delegate directly, so it must be set before the tickable is added.
            /// </summary>
            public Action Action;
            public void Tick() => Action();
        }

        [Fact]
        public void UpdateLoopTicksInOrderEachFixedStepIncludingTickablesAddedMidPass()
        {
            var log = new List<string>();
            var tickables = CoreServiceLocator.Instance.Updater.Tickables;
            var late = new Tickable { Action = () => log.Add("late") };
            tickables.Add(new Tickable { Action = () => log.Add("a") });
            // The contains check adds "late" only once, during the first pass, while the loop is
            // still walking the list.
            tickables.Add(new Tickable { Action = () => { log.Add("b"); if (!tickables.Contains(late)) tickables.Add(late); } });
            EngineLoop.RunFrames(2);
            // The count of fixed steps is taken from the engine clock because two frames can run
            // more than two fixed steps.
            int steps = (int)Math.Round(Time.fixedTime / Time.fixedDeltaTime);
            Assert.True(steps >= 2);
            // "late" runs in the same pass it was added, right after "b", so the loop sees items
            // appended during iteration.
            Assert.Equal(new[] { "a", "b", "late" }, log.GetRange(0, 3));
            // Every fixed step ticks all three items; for example, 2 steps give 6 entries: a, b,
            // late, a, b, late.
            Assert.Equal(steps * 3, log.Count);
        }

        [Fact]
        public void OpenPdfReadsTheBundledOnePagePdf()
        {
            var path = Path.Combine(Application.streamingAssetsPath, "HPS_v10.pdf");
            var text = File.ReadAllText(path);
            Assert.StartsWith("%PDF-", text);
            // In a PDF, "/Count 1" in the page tree means the document has a single page.
            Assert.Contains("/Count 1", text);
            var go = new GameObject("Printer");
            // Record.Exception returns null when OpenPDF throws nothing.
            Assert.Null(Record.Exception(() => go.AddComponent<NewMonoBehaviour>().OpenPDF()));
        }
    }
}
