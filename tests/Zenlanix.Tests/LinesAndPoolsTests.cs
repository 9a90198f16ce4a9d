/*
 * Tests the tracer gradients built by `LineRenderingUtils`, `LineRenderingComponent` clearing,
 * pooling and layer switching, the `ObjectPoolingController` asset pool and the `SimpleObjectPool`
 * component. Private fields are set through `RangeScene.Set`. Where a component reads them on
 * start-up, its `GameObject` is inactive first, so Unity runs `Awake` only once the values are in
 * place.
 */
using System.Linq;
using Range;
using UnityEngine;
using Utils;
using Xunit;
using Zenlanix.EventSystem;
using Zenlanix.Flight;
using Zenlanix.Pooling;

namespace Zenlanix.Tests
{
    /// <summary>Tracer gradients, pooled line components, the pooling controller asset and the simple pool.</summary>
    public class LinesAndPoolsTests
    {
        /// <summary>
        /// Each test instance gets a freshly loaded scene.
        /// </summary>
        private readonly RangeScene _scene = RangeScene.Load();

        /// <summary>
        /// Alpha keys are flattened into (alpha, time) pairs rounded to four places, so float noise
        /// cannot break the exact array comparisons.
        /// </summary>
        private static float[] Alphas(Gradient g) => g.alphaKeys.SelectMany(k => new[] { k.alpha, k.time }).Select(v => (float)System.Math.Round(v, 4)).ToArray();

        /// <summary>
        /// Each row gives active, report and flat, then the line's and the outline's (alpha, time)
        /// pairs. In every row the outline's last two alphas are half the line's: 0.85 against
        /// 0.425, for example.
        /// </summary>
        [Theory]
        [InlineData(true, false, false, new[] { 0.425f, 0f, 0.85f, 0.1f, 1f, 1f }, new[] { 0f, 0f, 0.425f, 0.1f, 0.5f, 1f })]
        [InlineData(false, true, false, new[] { 0f, 0f, 0.75f, 0.1f, 0.75f, 1f }, new[] { 0f, 0f, 0.375f, 0.1f, 0.375f, 1f })]
        [InlineData(false, false, true, new[] { 0f, 0f, 1f, 0.1f, 1f, 1f }, new[] { 0f, 0f, 0.5f, 0.1f, 0.5f, 1f })]
        [InlineData(false, false, false, new[] { 0f, 0f, 0.2f, 0.5f, 0.2f, 1f }, new[] { 0f, 0f, 0.1f, 0.1f, 0.1f, 1f })]
        public void GradientsFollowActiveReportFlatAndCompareModes(bool active, bool report, bool flat, float[] line, float[] outline)
        {
            var gradients = LineRenderingUtils.GetGradientsForLineRenderers(active, report, flat, Color.white);
            Gradient lineGradient = gradients.Item1, outlineGradient = gradients.Item2;
            Assert.Equal(line, Alphas(lineGradient));
            Assert.Equal(outline, Alphas(outlineGradient));
            // The line takes the given colour on every key; the outline is always black.
            Assert.All(lineGradient.colorKeys, k => Assert.Equal(Color.white, k.color));
            Assert.All(outlineGradient.colorKeys, k => Assert.Equal(Color.black, k.color));
        }

        [Fact]
        public void SceneTracerClearsOnRecommendedClubAndWhenPooled()
        {
            // Reads the scene's private tracer field from `FlightSimulation` by reflection.
            var tracer = (LineRenderingComponent)typeof(FlightSimulation).GetField("_lineRenderingComponentDisplay1",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_scene.Flight);
            tracer.GetLineRenderer().positionCount = 4;
            // Selecting a recommended club clears the tracer's points.
            EventManager.Instance.GetEvent<OnRecommendedClubSelected>().Invoke();
            Assert.Equal(0, tracer.GetLineRenderer().positionCount);

            tracer.GetLineRenderer().positionCount = 4;
            // Pooling with false clears the points and deactivates the object; true activates it
            // again.
            tracer.InitializePooledObject(false);
            Assert.Equal(0, tracer.GetLineRenderer().positionCount);
            Assert.False(tracer.gameObject.activeSelf);
            tracer.InitializePooledObject(true);
            Assert.True(tracer.gameObject.activeSelf);

            // A HittingView line only loses its points.
            tracer.gameObject.name = "HittingViewTracer";
            // Under this name, pooling with false clears the points but leaves the object active.
            tracer.InitializePooledObject(false);
            Assert.True(tracer.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(LineRenderingType.FlightViewLine, "HittingView", "IsometricView")]
        [InlineData(LineRenderingType.RangeViewLine, "Default", "Default")]
        public void WidthCurveSwitchesLayersOnlyForFlightViewLines(LineRenderingType type, string reportLayer, string otherLayer)
        {
            var go = new GameObject("Line");
            // Kept inactive until `_lineRenderingType` is set, so the component starts with that
            // type.
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Geometry");
            var line = go.AddComponent<LineRenderingComponent>();
            RangeScene.Set(line, "_lineRenderingType", type);
            go.SetActive(true);
            var curve = new AnimationCurve(new Keyframe(0f, 2f));
            bool flight = type == LineRenderingType.FlightViewLine;

            // A flight-view line moves to the report layer with true and to the other layer with
            // false; a range-view line stays on Geometry.
            line.SetWidthCurve(curve, true);
            Assert.Same(curve, line.GetLineRenderer().widthCurve);
            Assert.Equal(flight ? LayerMask.NameToLayer(reportLayer) : LayerMask.NameToLayer("Geometry"), go.layer);
            line.SetWidthCurve(curve, false);
            Assert.Equal(flight ? LayerMask.NameToLayer(otherLayer) : LayerMask.NameToLayer("Geometry"), go.layer);
            // Setting visibility to false sends only a flight-view line to UI; setting it to true
            // puts either type on Geometry.
            line.SetToVisibleLayer(false);
            Assert.Equal(flight ? LayerMask.NameToLayer("UI") : LayerMask.NameToLayer("Geometry"), go.layer);
            line.SetToVisibleLayer(true);
            Assert.Equal(LayerMask.NameToLayer("Geometry"), go.layer);
        }

        /// <summary>
        /// The prefab carries an Outline child and the line component; the parent is given by name.
        /// </summary>
        private static ObjectPoolingController Pool(string parent)
        {
            var prefab = new GameObject("PooledTracer");
            new GameObject("Outline").transform.SetParent(prefab.transform);
            prefab.AddComponent<LineRenderingComponent>();
            var pool = ScriptableObject.CreateInstance<ObjectPoolingController>();
            RangeScene.Set(pool, "poolableToCreate", prefab);
            RangeScene.Set(pool, "poolableObjectParent", parent);
            return pool;
        }

        [Fact]
        public void PoolingControllerFillsUnderItsParentGrowsWhenEmptyAndDisposes()
        {
            var parent = new GameObject("Tracers");
            var pool = Pool("Tracers");
            // `InitializePool` creates two inactive clones under the named parent; each keeps its
            // Outline child and has a `LineRenderer`.
            pool.InitializePool();
            Assert.Equal(2, pool.GetCountOfExisting());
            Assert.Equal(2, parent.transform.childCount);
            var clone = parent.transform.GetChild(0);
            Assert.False(clone.gameObject.activeSelf);
            Assert.Equal(1, clone.childCount);
            Assert.NotNull(clone.GetComponent<LineRenderer>());

            // Asking for three when two are stored still returns three and empties the store. An
            // empty pool creates a new object on `GetPoolable`, so the parent ends with 4
            // children: 2 initial plus 2 created.
            var taken = pool.GetPoolables(3);
            Assert.Equal(3, taken.Count);
            Assert.Equal(0, pool.GetCountOfExisting());
            Assert.NotNull(pool.GetPoolable());
            Assert.Equal(4, parent.transform.childCount);
            Assert.Equal(2, pool.GetTransformOfPoolables(2).Count(t => t.parent == parent.transform));

            var back = (LineRenderingComponent)taken[0];
            back.gameObject.SetActive(true);
            back.GetLineRenderer().positionCount = 3;
            // `AddPoolable` deactivates the object and clears its points. `Dispose` empties the
            // store and destroys the object, which Unity's `==` then reports as null.
            pool.AddPoolable(back);
            Assert.False(back.gameObject.activeSelf);
            Assert.Equal(0, back.GetLineRenderer().positionCount);
            pool.Dispose();
            Assert.Equal(0, pool.GetCountOfExisting());
            Assert.True(back.gameObject == null);
        }

        [Fact]
        public void PoolingControllerWithoutOrWithAMissingParentInstantiatesGlobally()
        {
            // An empty parent name leaves pooled objects at the scene root.
            var global = Pool("");
            global.InitializePool();
            Assert.Null(global.GetPoolable().GetTransform().parent);

            // An unknown parent name still fills two objects at the root, but `GetParent` throws.
            var missing = Pool("NoSuchParent");
            missing.InitializePool();
            Assert.Equal(2, missing.GetCountOfExisting());
            Assert.Null(missing.GetPoolable().GetTransform().parent);
            Assert.Throws<System.NullReferenceException>(() => missing.GetParent());
        }

        [Fact]
        public void SimplePoolPrefillsReusesInactiveObjectsAndIgnoresStrangers()
        {
            var host = new GameObject("Pool");
            // The host stays inactive until both fields are set, so the pool prefills with the
            // intended object and amount.
            host.SetActive(false);
            var pool = host.AddComponent<SimpleObjectPool>();
            RangeScene.Set(pool, "_pooledObject", new GameObject("Marker"));
            RangeScene.Set(pool, "_pooledAmount", 2);
            host.SetActive(true);
            EngineLoop.RunFrame();
            Assert.Equal(2, host.transform.childCount);

            // Objects come back activated, the first child first and then the second.
            var first = pool.GetPooledObject();
            Assert.True(first.activeSelf);
            Assert.Same(host.transform.GetChild(1).gameObject, pool.GetPooledObject());
            // With both prefilled objects in use, the pool grows; the grown one is handed out
            // active.
            var grown = pool.GetPooledObject();
            Assert.True(grown.activeSelf);
            // The grown object is in use, so the next request grows the pool again.
            Assert.NotSame(grown, pool.GetPooledObject());
            Assert.Equal(4, host.transform.childCount);

            // `ReturnToPool` puts a pooled object back under the host and deactivates it, even
            // after it was unparented.
            first.transform.SetParent(null);
            pool.ReturnToPool(first);
            Assert.False(first.activeSelf);
            Assert.Same(host.transform, first.transform.parent);
            var stranger = new GameObject("Stranger");
            // An object the pool did not create is left untouched, and the next request reuses the
            // returned first object.
            pool.ReturnToPool(stranger);
            Assert.True(stranger.activeSelf);
            Assert.Same(first, pool.GetPooledObject());
        }
    }
}
