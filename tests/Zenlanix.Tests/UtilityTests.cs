/*
 * Tests for the shared helpers: reflection-based property copying, string, number and vector
 * extensions, canvas visibility and child walking, null checks that log, URL escaping, JSON
 * parsing, DataModel keys and ColorLibrary. Each test loads the scene in the constructor so the
 * Unity objects it creates have a live scene. The Source and Destination classes are built so each
 * property hits a different copy rule. Tests that capture Console.Error put the original writer
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Extensions;
using Newtonsoft.Json;
using Range;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Zenlanix.Extensions;
using Zenlanix.SDK;
using Zenlanix.Tools;
using Object = UnityEngine.Object;

namespace Zenlanix.Tests
{
    /// <summary>CopyProperties, the extension methods, MyEscapeURL2, JSON.Parse, DataModel keys and ColorLibrary.</summary>
    public class UtilityTests
    {
        public UtilityTests() => RangeScene.Load();

        private class Source
        {
            /// <summary>
            /// Each Source property pairs with the Destination property of the same name to test
            /// one copy rule.
            /// </summary>
            public int Speed { get; set; } = 7;
            public string Name { get; set; } = "driver";
            /// <summary>
            /// The object-typed value cannot be assigned to Destination's float Loft, so that copy
            /// is skipped.
            /// </summary>
            public object Loft { get; set; } = "not a float";
            public int Hidden { get; set; } = 3;
            /// <summary>
            /// Its getter always throws, so copying this property must be skipped rather than fail
            /// the whole copy.
            /// </summary>
            public int Broken => throw new InvalidOperationException();
        }

        private class Destination
        {
            public int Speed { get; set; }
            public object Name { get; set; }
            public float Loft { get; set; } = 1f;
            /// <summary>
            /// The private setter makes Hidden unwritable from outside, so it stays 0 after the
            /// copy.
            /// </summary>
            public int Hidden { get; private set; }
            public int Broken { get; set; } = 5;
        }

        [Fact]
        public void CopyPropertiesCopiesWhatMatchesSkipsTheRestAndThrowsOnNull()
        {
            var destination = new Destination();
            new Source().CopyProperties(destination);
            Assert.Equal(7, destination.Speed);
            // A string value is assignable to the object-typed Name, so it is copied.
            Assert.Equal("driver", destination.Name);
            Assert.Equal(1f, destination.Loft);
            Assert.Equal(0, destination.Hidden);
            Assert.Equal(5, destination.Broken);
            // Assert.Throws needs the exact Exception type, not a subclass, for both a null source
            // and a null destination.
            Assert.Throws<Exception>(() => ((object)null).CopyProperties(destination));
            Assert.Throws<Exception>(() => new Source().CopyProperties(null));
        }

        [Fact]
        public void StringAndNumberHelpers()
        {
            Assert.True("Driver".Contains("RIV", CompareOptions.IgnoreCase, CultureInfo.InvariantCulture));
            Assert.False("Driver".Contains("RIV", CompareOptions.None, CultureInfo.InvariantCulture));
            // The string comes from the current culture's ToString, so the parse must round-trip
            // in that same culture.
            Assert.Equal(2.5f, ExtensionMethods.ConvertStringToFloat(2.5f.ToString()));
            // Text that is not a number gives 0 rather than throwing.
            Assert.Equal(0f, ExtensionMethods.ConvertStringToFloat("abc"));
            Assert.Equal("12.5", ExtensionMethods.IsolateNumericValueFrontString("12.5 yds"));
            // The minus sign is dropped, so "-3" comes back as "3".
            Assert.Equal("3", ExtensionMethods.IsolateNumericValueFrontString("-3"));
            Assert.Null(ExtensionMethods.IsolateNumericValueFrontString(null));
            // Passing true puts a space between the value and the suffix; false joins them
            // directly.
            Assert.Equal("150 mph", ExtensionMethods.AppendSuffix("150", "mph", true));
            Assert.Equal("150%", ExtensionMethods.AppendSuffix("150", "%", false));
            // The space becomes %20 and the ampersand becomes %26.
            Assert.Equal("a%20b%26c", "a b&c".MyEscapeURL2());
        }

        [Fact]
        public void VectorListsConvertBothWaysAndKeepNull()
        {
            // A null list converts to null in both directions instead of an empty list.
            Assert.Null(((List<SerializableVector3>)null).ToVector3());
            Assert.Null(((List<Vector3>)null).ToSerizableVector3());
            var round = new List<Vector3> { new Vector3(1, 2, 3) }.ToSerizableVector3().ToVector3();
            Assert.Equal(new Vector3(1, 2, 3), round.Single());
        }

        [Fact]
        public void CanvasVisibilityAndChildrenInDepthFirstOrder()
        {
            var go = new GameObject("Ui");
            var group = go.AddComponent<CanvasGroup>();
            group.SetVisibility(false);
            // Hiding a group sets alpha to 0 and turns off both interaction and raycast blocking.
            Assert.Equal((0f, false, false), (group.alpha, group.interactable, group.blocksRaycasts));
            group.SetVisibility(true);
            Assert.Equal((1f, true, true), (group.alpha, group.interactable, group.blocksRaycasts));
            var canvas = go.AddComponent<Canvas>();
            canvas.SetVisibility(false);
            Assert.False(canvas.enabled);

            GameObject Child(string name, GameObject parent) { var c = new GameObject(name); c.transform.SetParent(parent.transform); return c; }
            var a = Child("a", go);
            Child("a1", a);
            Child("b", go);
            // Children come back depth-first, so a1 appears before its parent's sibling b.
            Assert.Equal(new[] { "a", "a1", "b" }, ExtensionMethods.GetAllChildren(go.transform).Select(t => t.name));
        }

        [Fact]
        public void NullChecksLogEveryNullIndexThenThrowAndSerializedFieldCheckNamesUnsetFields()
        {
            var destroyed = new GameObject("gone");
            // The destroyed object at index 2 has to count as null alongside the plain null at
            // index 1.
            Object.Destroy(destroyed);
            var errors = new StringWriter();
            var console = Console.Error;
            Console.SetError(errors);
            try
            {
                // Both null indexes are logged before the NullReferenceException is thrown.
                Assert.Throws<NullReferenceException>(() => ExtensionMethods.HandleNullChecks(new GameObject("ok"), null, destroyed));
                ExtensionMethods.HandleNullChecksArray(new Object[] { new GameObject("ok") });
                var holder = new GameObject("Flight");
                // The holder is deactivated before the component is added, so the component's
                // Awake does not run.
                holder.SetActive(false);
                var flight = holder.AddComponent<FlightSimulationFSXPro>();
                // Reports each serialized field declared in the named source file that is still
                // unassigned.
                flight.CheckForSerializeFieldNulls(true, "FlightSimulationFSXPro.cs");
            }
            finally { Console.SetError(console); }
            var log = errors.ToString();
            Assert.Contains("null at this index: 1", log);
            Assert.Contains("null at this index: 2", log);
            Assert.DoesNotContain("index: 0", log);
            Assert.Contains("FIELD NOT ASSIGNED: <color=white><i>_cameraTargetTransform", log);
            // Fields declared in the base class (another file) are not checked from this file.
            Assert.DoesNotContain("_projectileGameObject", log);
        }

        [Fact]
        public void JsonParseReadsGoodTextAndThrowsOnMalformedText()
        {
            // Parsing then printing drops the input's whitespace.
            Assert.Equal("{\"speed\":150,\"club\":\"driver\"}", JSON.Parse("{ \"speed\": 150, \"club\": \"driver\" }").ToString());
            // ThrowsAny accepts JsonException or any type derived from it for the truncated text.
            Assert.ThrowsAny<JsonException>(() => JSON.Parse("{ \"speed\": "));
        }

        private class Model : DataModel { }

        [Fact]
        public void DataModelKeysFromAStringKeyOrAGuidAndColorLibraryKeepsItsList()
        {
            var guid = Guid.NewGuid();
            var model = ScriptableObject.CreateInstance<Model>();
            RangeScene.Set(model, "stringKey", guid.ToString());
            // The Guid key stays empty until Initialize parses the string key.
            Assert.Equal(Guid.Empty, model.GetGuidKey());
            model.Initialize();
            Assert.Equal(guid, model.GetGuidKey());
            RangeScene.Set(model, "stringKey", "not a guid");
            model.Initialize();
            // A string key that is not a Guid leaves the Guid key empty instead of throwing.
            Assert.Equal(Guid.Empty, model.GetGuidKey());
            model.SetGuidKey(guid);
            // SetGuidKey updates both forms, so GetKey returns the Guid as a string.
            Assert.Equal((guid, guid.ToString()), (model.GetGuidKey(), model.GetKey()));

            var colors = new List<Color> { Color.white };
            var library = ScriptableObject.CreateInstance<ColorLibrary>();
            library.Initialize(colors);
            colors.Add(Color.black);
            // The library keeps the list it was given, so a color added afterwards shows up in
            // GetColors.
            Assert.Same(colors, library.GetColors());
        }
    }
}
