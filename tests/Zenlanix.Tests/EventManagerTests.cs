/*
 * Checks EventManager's lookup of event objects by type and each typed Invoke method against the
 * delegate of matching shape. It then checks the events whose own Invoke methods store a payload
 * on the event before calling listeners. Each test builds its own manager and appends every call
 * to one string log, so a single comparison checks both order and arguments.
 */
using System;
using UnityEngine;
using Xunit;
using Zenlanix.EventSystem;

namespace Zenlanix.Tests
{
    public class EventManagerTests
    {
        [Fact]
        public void GetEventFindsTheRegisteredTypeAndNullOtherwise()
        {
            var manager = new EventManager();

            // GetEvent returns an instance of the registered type and the same instance on every
            // call.
            Assert.IsType<OnCameraResizerEvent>(manager.GetEvent<OnCameraResizerEvent>());
            Assert.Same(manager.GetEvent<OnCameraResizerEvent>(), manager.GetEvent<OnCameraResizerEvent>());
            // BaseEvent has no registered event of its own, so the lookup gives null rather than
            // one of its subtypes.
            Assert.Null(manager.GetEvent<BaseEvent>());
        }

        [Fact]
        public void EachInvokeFormReachesTheDelegateOfItsShape()
        {
            var manager = new EventManager();
            var ev = manager.GetEvent<OnFlightStatusEvent>();
            string log = "";
            ev.simpleEvent += () => log += "simple;";
            ev.boolEvent += b => log += $"bool {b};";
            ev.intEvent += i => log += $"int {i};";
            ev.doubleStringEvent += (a, b) => log += $"strings {a} {b};";
            // The three floats are summed, so 1, 2, 3 appears as 6.
            ev.tripleFloatEvent += (a, b, c) => log += $"floats {a + b + c};";
            ev.objectEvent += o => log += $"object {o};";
            ev.twoGameObjectEvent += (a, b) => log += $"objects {a.name} {b.name};";

            manager.Invoke<OnFlightStatusEvent>();
            manager.InvokeBool<OnFlightStatusEvent>(true);
            manager.InvokeInt<OnFlightStatusEvent>(3);
            manager.InvokeDoubleStrings<OnFlightStatusEvent>("a", "b");
            manager.InvokeTripleFloat<OnFlightStatusEvent>(1, 2, 3);
            manager.InvokeObject<OnFlightStatusEvent>("x");
            manager.InvokeTwoGameObject<OnFlightStatusEvent>(new GameObject("g1"), new GameObject("g2"));
            // No float handler is attached here, so this call adds nothing to the log.
            manager.InvokeFloat<OnFlightStatusEvent>(1f);

            Assert.Equal("simple;bool True;int 3;strings a b;floats 6;object x;objects g1 g2;", log);
        }

        [Fact]
        public void TheRemainingInvokeFormsReachTheirDelegates()
        {
            var manager = new EventManager();
            var ev = manager.GetEvent<OnCameraResizerEvent>();
            string log = "";
            ev.stringEvent += s => log += $"string {s};";
            ev.doubleIntEvent += (a, b) => log += $"ints {a} {b};";
            ev.floatEvent += f => log += $"float {f};";
            ev.floatFloatEvent += (a, b) => log += $"floats {a} {b};";
            ev.doubleEvent += d => log += $"double {d};";
            ev.doubleBoolEvent += (a, b) => log += $"bools {a} {b};";
            ev.boolStringEvent += (a, b) => log += $"bool string {a} '{b}';";
            ev.gameObjectEvent += g => log += $"object {g.name};";

            manager.InvokeString<OnCameraResizerEvent>("s");
            manager.InvokeDoubleInts<OnCameraResizerEvent>(1, 2);
            manager.InvokeFloat<OnCameraResizerEvent>(1.5f);
            manager.InvokeFloatFloat<OnCameraResizerEvent>(1, 2);
            manager.InvokeDouble<OnCameraResizerEvent>(2.5);
            manager.InvokeDoubleBool<OnCameraResizerEvent>(true, false);
            // Only the bool is given, and the string arrives empty or null; both print as ''.
            manager.InvokeBoolString<OnCameraResizerEvent>(true);
            manager.InvokeGameObject<OnCameraResizerEvent>(new GameObject("g"));

            Assert.Equal("string s;ints 1 2;float 1.5;floats 1 2;double 2.5;bools True False;bool string True '';object g;", log);
            // A type that is not registered has no event to invoke.
            Assert.Throws<NullReferenceException>(() => manager.Invoke<SwapViewWithParent>());
        }

        [Fact]
        public void PayloadEventsStoreTheirValuesBeforeTheyReachTheirListeners()
        {
            var manager = new EventManager();
            string log = "";
            var paging = manager.GetEvent<OnPageTableEvent>();
            // The handler reads PageIndex, which already holds 2 when it runs.
            paging.pageEvent += (p, m) => log += $"page {p}/{m} {paging.PageIndex};";
            paging.InvokePaging(2, 9);
            var tree = manager.GetEvent<OnShotTreeResizeEvent>();
            // A new tree event starts expanded.
            Assert.True(tree.Expanded);
            tree.expansionEvent += (e, m) => log += $"tree {e} {m} {tree.Expanded};";
            // Logged as False True False: Expanded is already false inside the handler.
            tree.InvokeExpansion(false, true);
            var tracers = manager.GetEvent<OnToggleTracersEvent>();
            tracers.boolEvent += b => log += $"compare {tracers.CompareMode};";
            // CompareMode is set from the bool before the handler reads it.
            tracers.InvokeBool(true);
            manager.GetEvent<OnFilterSessionsByItemEvent>().filteringEvent += (o, on) => log += $"filter {o} {on};";
            manager.GetEvent<OnFilterSessionsByItemEvent>().InvokeFiltering("club", false);
            manager.GetEvent<OnTableColumnIndexChangedEvent>().dragColumnEvent += (o, p, i) => log += $"drag {o} {p} {i};";
            manager.GetEvent<OnTableColumnIndexChangedEvent>().InvokeDragEvent("table", 3, 1);
            var create = manager.GetEvent<CreatePageEvent>();
            create.typeEvent += t => log += $"create {t.Name};";
            create.typeAndDataEvent += (t, d) => log += $"create {t.Name} {d};";
            create.InvokeType<OnPageTableEvent>();
            // Without data InvokeType calls typeEvent only; with data it calls typeAndDataEvent
            // only.
            create.InvokeType<OnPageTableEvent>(7);
            manager.GetEvent<OnHidePageEvent>().typeEvent += t => log += $"hide {t.Name};";
            manager.GetEvent<OnHidePageEvent>().InvokeType<CreatePageEvent>();
            manager.GetEvent<OnShowPageEvent>().showPageWithData += (t, d) => log += $"show {t.Name} {d};";
            manager.GetEvent<OnShowPageEvent>().ShowPage<OnHidePageEvent>("x");
            manager.GetEvent<SimulateNormalizationShot>().shotEvent += (o, a, b, c) => log += $"shot {o} {a} {b} {c};";
            manager.GetEvent<SimulateNormalizationShot>().InvokeShot("s", 1, 2, 3);
            manager.GetEvent<OnOpenClubsAndTagsSettings>().openClubsAndTagsmenuEvent += (t, e, g, s) => log += $"tags {t} {e} {g} {s == null};";
            // The fourth argument is left out and reaches the handler as null.
            manager.GetEvent<OnOpenClubsAndTagsSettings>().InvokeOpenClubAndTagMenu(1, true, "group");

            Assert.Equal("page 2/9 2;tree False True False;compare True;filter club False;drag table 3 1;create OnPageTableEvent;" +
                         "create OnPageTableEvent 7;hide CreatePageEvent;show OnHidePageEvent x;shot s 1 2 3;tags 1 True group True;", log);
        }

        [Fact]
        public void BrandImageImportKeepsTwoSlotsChosenByTheSquareFlag()
        {
            var brand = new EventManager().GetEvent<OnBrandImageImport>();
            // Only identity is checked for these arrays, not content.
            byte[] square = { 1 }, banner = { 2 };
            byte[] seen = null;
            brand.objectEvent += _ => seen = brand.imageBrand;
            // The first image is what imageBrand reads. After InvokeBool(false), imageBrand reads
            // the second image while imageBrandSquare still holds the first.
            brand.InvokeObject(square);
            Assert.Same(square, seen);
            brand.InvokeBool(false);
            brand.InvokeObject(banner);
            Assert.Same(banner, seen);
            Assert.Same(square, brand.imageBrandSquare);

            object[] pair = null;
            brand.doubleObjectEvent += (a, b) => pair = new[] { a, b };
            // The handler gets the stored square image, not the null passed in, and null in place
            // of the string, which is not a byte array.
            brand.InvokeDoubleObject(null, "not bytes", overwriteSquare: false);
            Assert.Same(square, pair[0]);
            Assert.Null(pair[1]);
        }
    }
}
