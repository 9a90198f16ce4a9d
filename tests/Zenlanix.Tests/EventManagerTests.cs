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

            Assert.IsType<OnCameraResizerEvent>(manager.GetEvent<OnCameraResizerEvent>());
            Assert.Same(manager.GetEvent<OnCameraResizerEvent>(), manager.GetEvent<OnCameraResizerEvent>());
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
            manager.InvokeFloat<OnFlightStatusEvent>(1f);

            Assert.Equal("simple;bool True;int 3;strings a b;floats 6;object x;objects g1 g2;", log);
        }
    }
}
